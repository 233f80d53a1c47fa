/*
 * A property of an instruction setup: name, value and operator strings.
 */
namespace VirtualTrackerShared.DataContracts.InstructionSetUp
{
    public class InstructionProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Operator { get; set; }
    }
}

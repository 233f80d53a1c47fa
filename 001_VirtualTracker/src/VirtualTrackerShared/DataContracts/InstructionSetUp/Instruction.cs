/*
 * Instruction setup: a title plus name, value and operator properties, starting as an empty list.
 */
using System.Collections.Generic;

namespace VirtualTrackerShared.DataContracts.InstructionSetUp
{
    public class Instruction
    {
        public string Title { get; set; }
        public List<InstructionProperty> Properties { get; set; } = new List<InstructionProperty>();
    }
}

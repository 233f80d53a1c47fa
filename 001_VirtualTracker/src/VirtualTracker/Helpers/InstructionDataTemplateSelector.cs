/*
 * Picks the row template for instruction lists from the item's runtime type, then its
 * InstructionType text, then its title. The checks run in a fixed order and the first match wins,
 * so moving a check changes which template an item gets.
 */
using VirtualTracker.Models;
using VirtualTracker.Resources;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class InstructionDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate InstructionCheckboxTemplate { get; set; }
        public DataTemplate InstructionCheckboxWithMapTemplate { get; set; }
        public DataTemplate InstructionCheckboxWithFormTemplate { get; set; }
        public DataTemplate InstructionInformationTemplate { get; set; }
        public DataTemplate InstructionLockTemplate { get; set; }
        public DataTemplate InstructionContentTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ScreeningInstructionResponse)
            {
                return InstructionCheckboxWithMapTemplate;
            }
            // Anything that is not a TaskInstruction, null included, falls back to the content
            // template.
            var instruction = item as TaskInstruction;
            if (instruction == null)
            {
                return InstructionContentTemplate;
            }
            // An InstructionStep gets the form template before its InstructionType is looked at.
            if (instruction is InstructionStep)
            {
                return InstructionCheckboxWithFormTemplate;
            }
            // Matching ignores case; a null or unlisted type skips the switch, so e.g. "Checkbox"
            // goes on to the title check.
            switch (instruction.InstructionType?.ToLowerInvariant())
            {
                case "locked":
                    return InstructionLockTemplate;
                case "information":
                    return InstructionInformationTemplate;
                case "content":
                    return InstructionContentTemplate;
            }
            if (string.Equals(instruction.Title, Labels.CompleteHealthScreeningTitle, System.StringComparison.OrdinalIgnoreCase))
            {
                return InstructionCheckboxWithMapTemplate;
            }
            return InstructionCheckboxTemplate;
        }
    }
}

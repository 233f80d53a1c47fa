/*
 * Shows a support step with at least one contact in the step template; null or empty Contacts, or
 * an item of another type, gets the card template.
 */
using VirtualTracker.Models;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class SupportStepTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StepTemplate { get; set; }
        public DataTemplate CardTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is SupportSteps step && step.Contacts != null && step.Contacts.Count > 0 ? StepTemplate : CardTemplate;
        }
    }
}

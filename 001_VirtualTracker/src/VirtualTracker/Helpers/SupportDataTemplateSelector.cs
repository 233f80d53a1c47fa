/*
 * Chooses a support contact's row template from which contact details it has.
 */
using VirtualTracker.Models;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class SupportDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SupportEmailTemplate { get; set; }
        public DataTemplate SupportCallTemplate { get; set; }
        public DataTemplate SupportExternalLinkTemplate { get; set; }
        public DataTemplate SupportDefaultTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var contact = item as SupportContact;
            // Priority is email, then phone, then website, so a contact with both phone and
            // website gets the call template. A non-SupportContact item or null reaches the
            // default template through the null-conditional checks.
            if (!string.IsNullOrWhiteSpace(contact?.Email))
                return SupportEmailTemplate;
            if (!string.IsNullOrWhiteSpace(contact?.Phone))
                return SupportCallTemplate;
            if (!string.IsNullOrWhiteSpace(contact?.Website))
                return SupportExternalLinkTemplate;
            return SupportDefaultTemplate;
        }
    }
}

/*
 * A 14-point label whose text is bound to Information on whatever binding context the view
 * receives.
 */
using Xamarin.Forms;

namespace VirtualTracker.SharedComponents
{
    public class DescriptionTemplate : ContentView
    {
        public DescriptionTemplate()
        {
            var description = new Label { FontSize = 14 };
            description.SetBinding(Label.TextProperty, "Information");
            Content = description;
        }
    }
}

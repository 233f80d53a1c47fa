/*
 * Popup page that shows a completion message; without an argument it uses the first-task text.
 */
using Rg.Plugins.Popup.Pages;
using VirtualTracker.Resources;
using VirtualTracker.ViewModels;

namespace VirtualTracker.Views
{
    public partial class FirstTaskComplete : PopupPage
    {
        public FirstTaskComplete() : this(Labels.FirstTaskCompleteText)
        {
        }

        public FirstTaskComplete(string message)
        {
            InitializeComponent();
            BindingContext = new FirstTaskCompleteViewModel(message);
        }
    }
}

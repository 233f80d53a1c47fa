/*
 * Holds the message for a completion popup and a command that closes it. Closing pops the top
 * popup when the popup stack is not empty, and otherwise navigates Shell back one level.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using VirtualTracker.Common;
using Xamarin.Forms;

namespace VirtualTracker.ViewModels
{
    public class FirstTaskCompleteViewModel : BaseViewModel
    {
        /// <summary>
        /// With this constructor, Message and CloseCommand both stay null.
        /// </summary>
        public FirstTaskCompleteViewModel()
        {
        }

        public FirstTaskCompleteViewModel(string message)
        {
            Message = message;
            CloseCommand = new Command(async () =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }
            });
        }

        public string Message { get; }

        public ICommand CloseCommand { get; }
    }
}

using System.Runtime.CompilerServices;
using VirtualTracker.Common;
using Xamarin.Forms;

namespace VirtualTracker.ViewModels
{
    public class FirstTaskCompleteViewModel : BaseViewModel
    {
        public FirstTaskCompleteViewModel()
        {
        }
    }
}

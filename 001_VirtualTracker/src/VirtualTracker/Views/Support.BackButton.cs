/*
 * Returning true consumes the hardware back press, so the support page cannot be left that way.
 */
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class Support : ContentPage
    {
        private SupportViewModel supportViewModel;

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}

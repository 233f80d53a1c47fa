/*
 * Displays one support entry: the constructor titles the page from the given steps, records a
 * telemetry event name, and binds a view model built from those same steps; a tap navigates back.
 */
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportDetailPage : ContentPage
    {
        public SupportDetailPage(SupportSteps supportSteps)
        {
            InitializeComponent();
            Title = supportSteps.Title;

            AppUtilities.EventName = TelemetryEventName.URLView;
            BindingContext = new SupporDetailViewModel(supportSteps);
        }

        async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Pops this page, returning to whichever page pushed it.
            await Navigation.PopAsync();
        }
    }
}

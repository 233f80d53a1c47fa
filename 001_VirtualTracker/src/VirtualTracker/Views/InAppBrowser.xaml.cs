/*
 * Hosts a page whose view model loads a URL each time the page appears, then logs a viewed event
 * on appearing and an exit event on leaving, both tagged with the view model's title and URL.
 */
using System.Collections.Generic;
using VirtualTracker.Enums;
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class InAppBrowser : ContentPage
    {
        InAppBrowserViewModel inAppBrowserViewModel;
        public InAppBrowser()
        {
            InitializeComponent();
            inAppBrowserViewModel = new InAppBrowserViewModel();
            BindingContext = inAppBrowserViewModel;
        }
        private void LogEvent(TelemetryEventName eventName, TelemetryAction actionName)
        {
            // Without an event name on the view model, no telemetry is sent at all, including the
            // exit event from OnDisappearing.
            if (inAppBrowserViewModel.EventName.HasValue)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("Title", inAppBrowserViewModel.Title);
                properties.Add("URL", inAppBrowserViewModel.URl);
                inAppBrowserViewModel.TrackEvent(eventName, actionName, properties);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            inAppBrowserViewModel.LoadUrl();
            // When no event name is set, the default value passed here is never used, because
            // LogEvent returns early in that case.
            LogEvent(inAppBrowserViewModel.EventName.GetValueOrDefault(), TelemetryAction.URLViewed);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            LogEvent(TelemetryEventName.URLView, TelemetryAction.ExitURL);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the back button does not leave
            // this page.
            return true;
        }
        private void webviewNavigating(object sender, WebNavigatingEventArgs e)
        {
        }

        private void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {

        }
    }
}

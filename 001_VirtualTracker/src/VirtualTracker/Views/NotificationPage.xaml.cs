/*
 * Shows a notifications screen backed by one view model created with the page. Each appearance
 * re-registers the model's message events, loads notifications, binds the model and records a
 * screen-view event; failures go to App Center crash reporting rather than escaping the async void
 * handler.
 */
using FFImageLoading.Svg.Forms;

using System;

using VirtualTracker.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        NotificationPageViewModel notificationPageViewModel;

        public NotificationPage()
        {
            InitializeComponent();

            notificationPageViewModel = new NotificationPageViewModel(false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // OnAppearing runs every time the page is shown, so events are unsubscribed before
                // subscribing again.
                notificationPageViewModel.UnsubscribeMessageEvents();
                notificationPageViewModel.SubscribeMessageEvents();

                await notificationPageViewModel.LoadNotificationsData();

                // Binding is set only after loading finishes.
                this.BindingContext = notificationPageViewModel;

                notificationPageViewModel.TrackEvent(Enums.TelemetryEventName.Notifications, Enums.TelemetryAction.ScreenViewed, new System.Collections.Generic.Dictionary<string, string>
                {
                    { "ScreenName", "In Notifications Screen" }
                });
            }
            catch (Exception ex)
            {
                // The alert appears only when the connectivity check returns true; the error is
                // tracked either way.
                if (notificationPageViewModel.CheckNetworkConnectivity())
                {
                    notificationPageViewModel.AlertMessage();
                }

                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "NotificationView", "Binding Error" },
                    { "CandidateNumber", Helpers.AppUtilities.Candidate.CandidateNumber }
                };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
            finally
            {
                // Cleared even after a failure.
                notificationPageViewModel.IsBusy = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so no back navigation happens.
            return true;
        }
    }
}

/*
 * Xamarin.Forms page that lists notifications, reloading them each time it appears and then
 * reporting a screen-view event. Load failures go to App Center Crashes with the candidate number,
 * and the hardware back button is consumed.
 */
using System;
using System.Collections.Generic;
using VirtualTracker.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Enums;
using Xamarin.Forms;
using VirtualTracker.Helpers;

namespace VirtualTracker.Views
{
    public partial class NotificationsList : ContentPage
    {
        NotificationPageViewModel notificationPageViewModel;

        public NotificationsList()
        {
            InitializeComponent();

            // One view model is created here and reused on every appearance.
            notificationPageViewModel = new NotificationPageViewModel(false);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Unsubscribing before subscribing aims to keep repeated appearances from stacking
                // extra subscriptions.
                notificationPageViewModel.UnsubscribeMessageEvents();
                notificationPageViewModel.SubscribeMessageEvents();
                await notificationPageViewModel.LoadNotificationsData();
                // The binding is set only after loading succeeds, so a failed load leaves the
                // earlier context in place.
                BindingContext = notificationPageViewModel;
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    {"ScreenName", "In Notifications Screen"}
                };
                notificationPageViewModel.TrackEvent(TelemetryEventName.Notifications, TelemetryAction.ScreenViewed, properties);
            }
            catch (Exception ex)
            {
                // The alert is shown only when the connectivity check returns true.
                if (notificationPageViewModel.CheckNetworkConnectivity())
                {
                    notificationPageViewModel.AlertMessage();
                }
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    {"NotificationsList","Binding Error" },
                    { "CandidateNumber",AppUtilities.Candidate.CandidateNumber }
                };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                // IsBusy is cleared on both the success and the error path.
                notificationPageViewModel.IsBusy = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it does not navigate away.
            return true;
        }
    }
}

/*
 * Shows the profile screen. Each time the page appears, it loads the view model's data, binds the
 * page to it and records a screen-view telemetry event, and it reports any failure to App Center
 * Crashes. Taps on SVG images open a digital-access or facility-access page for the item bound to
 * the tapped image, pushed onto the current Shell navigation stack without animation.
 */
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        private ProfilePageViewModel profileViewModel;
        public Profile()
        {
            InitializeComponent();
            // The view model is fetched once, in the constructor, and is reused on every
            // appearance.
            profileViewModel = (ProfilePageViewModel)App.GetViewModel<ProfilePageViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                profileViewModel.IsBusy = true;
                await profileViewModel.LoadData();
                // The binding context is set only after LoadData completes, so a failed load
                // leaves it unset or unrefreshed.
                BindingContext = profileViewModel;
                profileViewModel.TrackEvent(TelemetryEventName.Profile, TelemetryAction.ScreenViewed, new Dictionary<string, string>
                {
                    {"ScreenName", "In Profile Screen" }
                });
            }
            catch (Exception ex)
            {
                var telemetryProperties = new Dictionary<string, string>
                {
                    { "ProfileView", "Binding Error" },
                    { "CandidateNumber", AppUtilities.Candidate.CandidateNumber }
                };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, telemetryProperties);
            }
            finally
            {
                // This runs on success and on failure alike, so the busy flag is cleared either
                // way.
                profileViewModel.IsBusy = false;
            }
        }
        private async void TapGestureRecognizer_DigitalAccess(object sender, EventArgs e)
        {
            var svg = sender as SvgCachedImage;
            var digitalTool = svg.BindingContext as DigitalAccessTool;
            await Shell.Current.Navigation.PushAsync(new DigitalAccessPage(digitalTool),false);

        }

        private async void TapGestureRecognizer_FacilityAccess(object sender, EventArgs e)
        {
            var svg = sender as SvgCachedImage;
            var facility = svg.BindingContext as Location;
            await Shell.Current.Navigation.PushAsync(new FacilityAccessPage(facility), false);
        }

    }
}

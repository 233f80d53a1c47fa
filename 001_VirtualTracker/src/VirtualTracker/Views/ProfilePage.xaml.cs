/*
 * Shows a Xamarin.Forms profile screen that, on every appearance, loads its view model's data,
 * binds the page to it and sends a screen-viewed telemetry event. The view model is obtained once
 * in the constructor and reused each time. Errors from loading or binding are reported to App
 * Center with the candidate number instead of being rethrown.
 */
using System;
using System.Collections.Generic;

namespace VirtualTracker.Views
{
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\ProfilePage.xaml")]
    public partial class ProfilePage : Xamarin.Forms.ContentPage {
        private VirtualTracker.ViewModels.ProfilePageViewModel profileViewModel;

        [Obsolete]
        public ProfilePage() {
            InitializeComponent();
            profileViewModel = (VirtualTracker.ViewModels.ProfilePageViewModel)App.GetViewModel<VirtualTracker.ViewModels.ProfilePageViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                profileViewModel.IsBusy = true;
                await profileViewModel.LoadData();
                // Binding happens only after LoadData finishes, so a failed load leaves the page
                // unbound.
                BindingContext = profileViewModel;
                Dictionary<String, String> dict = new Dictionary<String, String>();
                dict.Add("ScreenName", "In Profile Screen");
                profileViewModel.TrackEvent(VirtualTracker.Enums.TelemetryEventName.Profile, VirtualTracker.Enums.TelemetryAction.ScreenViewed, dict);
            }
            catch (Exception ex)
            {
                Dictionary<String, String> errDict = new Dictionary<String, String>();
                errDict.Add("ProfileView", "Binding Error");
                errDict.Add("CandidateNumber", VirtualTracker.Helpers.AppUtilities.Candidate.CandidateNumber);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errDict);
            }
            finally
            {
                // Runs on both success and failure, so IsBusy is always cleared.
                profileViewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Returning true consumes the back button, so it never leaves this page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}

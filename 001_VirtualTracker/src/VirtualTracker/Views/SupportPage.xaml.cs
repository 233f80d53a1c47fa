/*
 * Loads support steps through a view model each time the page appears, binds the page to them and
 * records a screen-view telemetry event. Tapping a step's image opens that step's detail page.
 * Loading errors are reported to App Center Crashes rather than shown.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class SupportPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused, so each appearance reloads data into the
        /// same instance.
        /// </summary>
        private SupportViewModel supportViewModel;

        public SupportPage()
        {
            this.InitializeComponent();

            this.supportViewModel = new SupportViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                this.supportViewModel.IsBusy = true;

                await this.supportViewModel.LoadSupportData();

                // Assigned only after loading succeeds, so a failed load leaves the previous
                // binding context in place.
                BindingContext = this.supportViewModel;

                var properties = new Dictionary<string, string>
                {
                    { "ScreenName", "In Support Screen" }
                };

                this.supportViewModel.TrackEvent(TelemetryEventName.Support, TelemetryAction.ScreenViewed, properties);
            }
            catch (Exception ex)
            {

                var properties = new Dictionary<string, string>
                {
                    { "SupportView", "Binding Error" },
                    { "CandidateNumber", AppUtilities.Candidate.CandidateNumber }
                };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                // Runs on success and failure alike, so the busy flag never stays set.
                this.supportViewModel.IsBusy = false;
            }
        }

        private async void TapGestureRecognizer_SupporDetail(object sender, EventArgs e)
        {
            // The selected step is read from the tapped image's binding context.
            var selectedItem = (sender as SvgCachedImage).BindingContext as Models.SupportSteps;

            // The second argument turns off the push animation.
            await Shell.Current.Navigation.PushAsync(new SupportDetailPage(selectedItem), false);
        }

        //button back will not working on this page.
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}

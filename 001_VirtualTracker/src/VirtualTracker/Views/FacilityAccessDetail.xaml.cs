/*
 * Shows one location's details: the page binds to the passed location, while a separate view model
 * loads data and sends telemetry each time the page appears. Load failures go to App Center
 * Crashes, and a tap returns to the previous page.
 */
using VirtualTracker.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FacilityAccessDetail : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Created once in the constructor and supplies LocationCommand plus the loading and
        /// telemetry calls.
        /// </summary>
        readonly FacilityAccessViewModel viewModel;

        [Obsolete]
        public System.Windows.Input.ICommand LocationCommand => viewModel.LocationCommand;

        public FacilityAccessDetail(Models.Location facilityAccess)
        {
            InitializeComponent();
            viewModel = new FacilityAccessViewModel();
            // Raised after viewModel is assigned, so a binding to LocationCommand reads a non-null
            // view model.
            OnPropertyChanged(nameof(LocationCommand));
            // The binding context is the location itself, not viewModel.
            BindingContext = facilityAccess;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await viewModel.LoadData();
                Dictionary<string, string> eventProperties = new Dictionary<string, string>
                {
                    { "ScreenName", "In Facility Access Screen" }
                };
                viewModel.TrackEvent(Enums.TelemetryEventName.FacilityAccess, Enums.TelemetryAction.ScreenViewed, eventProperties);
            }
            catch (Exception ex)
            {
                // The alert appears only when CheckNetworkConnectivity returns true, but the error
                // is tracked either way.
                if (viewModel.CheckNetworkConnectivity())
                {
                    viewModel.AlertMessage();
                }
                Dictionary<string, string> eventProperties = new Dictionary<string, string>
                {
                    { "FacilityAccessView", "Binding Error"},
                    { "CandidateNumber", Helpers.AppUtilities.Candidate.CandidateNumber},
                };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, eventProperties);
            }
            finally
            {
                // Clears the busy flag even when LoadData throws.
                viewModel.IsBusy = false;
            }
        }

        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

    }
}

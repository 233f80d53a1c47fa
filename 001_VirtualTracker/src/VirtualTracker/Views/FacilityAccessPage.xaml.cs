/*
 * Loads data through the view model each time the page appears, then binds the page to it and
 * records a screen-view telemetry event. Failures go to App Center Crashes with the candidate
 * number, plus an alert when the connectivity check returns true. Tapping an item's image opens
 * its detail page, and another tap goes back.
 */
using System;
using System.Collections.Generic;
using VirtualTracker.Models;
using VirtualTracker.Enums;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Helpers;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FacilityAccessPage : ContentPage
    {
        FacilityAccessViewModel viewModel;


        public FacilityAccessPage() : this(null)
        {
        }

		public FacilityAccessPage(Location facilityAccess)
        {
            InitializeComponent();
            viewModel = new FacilityAccessViewModel();            
            // The given Location, null from the parameterless constructor, is the context only
            // until OnAppearing swaps in the view model.
            BindingContext = facilityAccess;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await viewModel.LoadData();
                // Binding after the load means the view first sees filled data.
                BindingContext = viewModel;
                var properties = new Dictionary<string, string>
                {
                    { "ScreenName", "In Facility Access Screen" }
                };
                viewModel.TrackEvent(TelemetryEventName.FacilityAccess, TelemetryAction.ScreenViewed, properties);
            }            
            catch (Exception ex) {
                if (viewModel.CheckNetworkConnectivity())
                {
                    viewModel.AlertMessage();
                }
                Dictionary<string, string> diagnostics = new Dictionary<string, string>
                {
                    { "FacilityAccessView", "Binding Error" },
                    { "CandidateNumber", AppUtilities.Candidate.CandidateNumber },
                };
                Crashes.TrackError(ex, diagnostics);
            }
            finally
            {
                // Runs on success and failure, so the busy state is always cleared.
                viewModel.IsBusy = false;
            }

        }

        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // The tapped image's binding context is its item; a context that is not a Location
            // yields null.
            var location = (sender as FFImageLoading.Svg.Forms.SvgCachedImage).BindingContext as Location;            
            // Passing false turns off the push animation.
            await Shell.Current.Navigation.PushAsync(new FacilityAccessDetail(location), false);


        }

        async void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {            
            await Navigation.PopAsync();
        }
    }
}

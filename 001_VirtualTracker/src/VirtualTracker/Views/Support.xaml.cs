using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class Support : ContentPage
    {
        private SupportViewModel supportViewModel;

        public Support()
        {
            InitializeComponent();
            supportViewModel = new SupportViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                supportViewModel.IsBusy = true;
                await supportViewModel.LoadSupportData();
                BindingContext = supportViewModel;
                //Track Screenview Telemetry Event
                var properties = new Dictionary<string, string> {
                        {"ScreenName", "In Support Screen"}
                    };
                supportViewModel.TrackEvent(TelemetryEventName.Support, TelemetryAction.ScreenViewed, properties);
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> {
                        {"SupportView", "Binding Error"},
                        { "CandidateNumber", AppUtilities.Candidate.CandidateNumber }
                    };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                supportViewModel.IsBusy = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}

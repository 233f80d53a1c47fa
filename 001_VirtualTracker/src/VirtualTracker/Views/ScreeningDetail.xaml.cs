using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScreeningDetail : ContentPage
    {
        public ScreeningDetail()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                screenDetailViewModel.IsBusy = true; // showing the busy indicator

                //Binding with view model
                await screenDetailViewModel.BindInstructionsToView();
                BindingContext = this.screenDetailViewModel;
                screenDetailViewModel.IsDataLoaded = true; // has the data been loaded

                var telemetryProperties = new Dictionary<string, string> // Telemetry properties
                {
                    { "TaskId", screenDetailViewModel.CurrentTask?.Id.ToString() },
                    { "TaskName", screenDetailViewModel.CurrentTask?.Name }
                };

                // Track the view of the screening details
                screenDetailViewModel.TrackEvent(TelemetryEventName.Task, TelemetryAction.TaskInstructionsViewed, telemetryProperties);
            }
            catch (Exception e)
            {
                screenDetailViewModel.AlertMessage();              
                var properties = new Dictionary<string, string>
                {
                    { "ProfileView", "Binding Error" },
                    {"CandidateNumber", AppUtilities.Candidate.CandidateNumber}

                };

                Crashes.TrackError(e, properties); // Track any errors
            }
            finally
            {
                screenDetailViewModel.IsBusy = false; // no longer show the busy indicator
            }

        }
    }
}

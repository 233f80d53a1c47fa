/*
 * Each time the page appears and the view model reports network connectivity, it checks the web
 * API timeout, loads journey, candidate and facility data in parallel into one view model, copies
 * the results to AppUtilities, resets message subscriptions and only then binds the page. Failures
 * are sent to App Center Crashes along with stored candidate and requisition numbers, and the
 * finally block clears the busy flag. Tapping a stage stores it on the same view model and opens
 * the tasks list with it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Common;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class StepsList : ContentPage
    {
        private StepsListViewModel viewModel;

        public StepsList()
        {
            InitializeComponent();
            viewModel = new StepsListViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (viewModel.CheckNetworkConnectivity())
                {
                    await WebAPIService.Instance.CheckTimeoutAsync();
                    var tasks = new List<Task>
                    {
                        viewModel.LoadJourneyData(),
                        viewModel.LoadCandidateData(true),
                        viewModel.LoadFacilityLocation()
                    };
                    // If any of the three loads throws, the exception reaches the catch, so
                    // neither the AppUtilities values nor the binding context are set on this
                    // pass.
                    await Task.WhenAll(tasks);

                    AppUtilities.Candidate = viewModel.CandidateData;
                    AppUtilities.PrimaryFacilityLocation = viewModel.PrimaryFacilityLocation;
                    AppUtilities.HiringManager = viewModel.HiringManager;

                    viewModel.UnsubscribeStatusChanges();
                    viewModel.SubscribeMessageEvents();

                    // Binding comes last, so the page shows data only after every load finishes;
                    // without connectivity this method never sets the binding context.
                    this.BindingContext = viewModel;
                }
            }
            catch (Exception ex)
            {
                string candidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
                string requisitionNumber = LocalStorageHelper.GetValue("RequisitionNumber");
                var properties = new Dictionary<string, string>
                {
                    { "StepsListView", ex.Message },
                    { "CandidateNumber", candidateNumber },
                    { "RequisitionNumber", requisitionNumber }
                };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                viewModel.IsBusy = false;
            }
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var grid = (Grid)sender;
            // The cast throws unless the sender is a Grid bound to a ChecklistStage; TasksList
            // receives the shared view model holding this selection.
            viewModel.SelectedStage = (ChecklistStage)grid.BindingContext;

            await Navigation.PushAsync(new TasksList(viewModel));
        }
    }
}

/*
 * Shows the tasks of the view model's selected stage and lets the user go back or open a task's
 * detail page. Binding happens in OnAppearing, only after a connectivity check and a timeout call
 * succeed. Before binding, the last task is marked and each task gets its icon. Any exception
 * there goes to App Center along with locally stored numbers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.ViewModels;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Common;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TasksList : ContentPage
    {
        /// <summary>
        /// Supplied by the constructor; both tap handlers and the binding depend on it.
        /// </summary>
        StepsListViewModel viewModel;
     

        public TasksList(StepsListViewModel stepsListViewModel)
        {
            InitializeComponent();
            viewModel = stepsListViewModel;
            
            

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // When offline, BindingContext stays unset, so the page shows no bound data.
                if (viewModel.CheckNetworkConnectivity())
                {
                    await WebAPIService.Instance.CheckTimeoutAsync();
                    var taskCount = viewModel.SelectedStage.Tasks.Count;
                    // With three tasks, index 2 gets IsLastItem; an empty list skips this and
                    // avoids index -1.
                    if (taskCount > 0)
                        viewModel.SelectedStage.Tasks[taskCount - 1].IsLastItem = true;

                    foreach (var task in viewModel.SelectedStage.Tasks)
                    {
                        // The icon is chosen from the status, due date and name.
                        task.TaskIcon = viewModel.GetTaskIconSource(task.Status, task.DueDate, task.TaskName);
                    }

                    //Set BindingContext for the page
                    BindingContext = viewModel;
                    
                }


            }
            catch (Exception ex)
            {
                //Capture the application exception using App Center 
                string candidateNum = LocalStorageHelper.GetValue("CandiateNumber");
                string reqNum = LocalStorageHelper.GetValue("RequisitionNumber");

                // The exception message is keyed by the page name next to the stored numbers.
                var properties = new Dictionary<string, string>
                    {
                        { "StepsListView", ex.Message },
                        { "CandidateNumber", candidateNum },
                        { "RequisitionNumber", reqNum }
                    };
                Crashes.TrackError(ex, properties);
            }

        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void TapGestureRecognizer_SelectedTapped(object sender, EventArgs e)
        {
            // The sender is taken as the row Grid, whose BindingContext is its ChecklistTask.
            var tappedItem = (sender as Grid).BindingContext as ChecklistTask;
            viewModel.SetCurrentTask(tappedItem);
            // SetCurrentTask runs before the push, so the current task is set when the detail page
            // is created.
            await Navigation.PushAsync(new InstructionsDetail());
        }
    }
}

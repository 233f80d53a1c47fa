using System;
using System.Collections.Generic;

using Xamarin.Forms;

using VirtualTracker.ViewModels;
using VirtualTracker.Models;
using VirtualTracker.Helpers;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Enums;
using VirtualTracker.SignalRClient;
using CoordinatorLayout.XamarinForms;
using Xamarin.Essentials;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {
        private InstructionsDetailViewModel screenDetailViewModel;
        private bool _isScrolled;

        public InstructionsDetail()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            screenDetailViewModel = new InstructionsDetailViewModel();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {

                screenDetailViewModel.IsBusy = true;

                screenDetailViewModel.BindInstructionsToView();
                BindingContext = screenDetailViewModel;

                screenDetailViewModel.IsDataLoaded = true;

                if (screenDetailViewModel.Title.Length > 38)
                {
                    _coordinatorLayout.ProportionalTopViewHeightMax = 0.39;
                }
                else if (screenDetailViewModel.Title.Length > 23)
                {
                    _coordinatorLayout.ProportionalTopViewHeightMax = 0.36;
                }
                else
                {
                    _coordinatorLayout.ProportionalTopViewHeightMax = 0.33;
                }

                _coordinatorLayout.ProportionalSnapHeight = _coordinatorLayout.ProportionalTopViewHeightMax;

                //Track task instructions viewed event
                var TaskInfo = new Dictionary<string, string>
                {
                    {"TaskId",screenDetailViewModel.CurrentTask?.Id.ToString()},
                    {"TaskName",screenDetailViewModel.CurrentTask?.Name }
                };

                screenDetailViewModel.TrackEvent(TelemetryEventName.Task, TelemetryAction.TaskInstructionsViewed, TaskInfo);
            }
            catch (Exception ex)
            {
                screenDetailViewModel.AlertMessage();

                var properties = new Dictionary<string, string>
                {
                    { "InstructionsDetailView", "Binding Error" },
                    { "CandidateNumber", AppUtilities.Candidate.CandidateNumber }
                };

                Crashes.TrackError(ex, properties);
            }
            finally
            {
                screenDetailViewModel.IsBusy = false;
            }

        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        void TapGestureRecognizer_Close(object sender, EventArgs e)
        {
            warningAlert.IsVisible = false;
            screenDetailViewModel.DueDateWarningAlert = false;
        }

        async void TapGestureRecognizer_LinkUrl(object sender, EventArgs e)
        {
            await Launcher.OpenAsync((sender as Label).Text);
        }

        async void TapGestureRecognizer_LinkToUrl(object sender, EventArgs e)
        {
            //Passing URL to In App Browser
            //Passing Instruction title to In App Browser
            TaskInstruction data = (TaskInstruction)((sender as Label).BindingContext);
            AppUtilities.InAppBrowserURL = data.TitleUrl;
            AppUtilities.InstructionTitle = data.Title;
            AppUtilities.EventName = TelemetryEventName.URLView;
            await Shell.Current.GoToAsync("InAppBrowser");
        }

        void SwipeGestureRecognizer_Swiped(object sender, SwipeEndedEventArgs e)
        {
            warningAlert.IsVisible = false;
            screenDetailViewModel.DueDateWarningAlert = false;
        }
        protected override bool OnBackButtonPressed()
        {
            return true;
        }


        async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (screenDetailViewModel.IsDataLoaded == true)
            {
                TaskInstruction data = (TaskInstruction)((sender as CheckBox).BindingContext);
                await screenDetailViewModel.UpdateStatusCommandExecuted(data);
            }
        }

        private void _coordinatorLayout_ExpansionEventHandler(object sender, ExpansionEventArgs e)
        {
            if (_coordinatorLayout.TopView != null && _coordinatorLayout.TopView.Height > 0)
            {
                if (_coordinatorLayout.TopView.Height < 86)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TopLabel.IsVisible = true;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TopLabel.IsVisible = false;
                    });
                }
            }
        }

        private void _coordinatorLayout_ScrollEventHandler(object sender, ScrollEventArgs e)
        {
            if (_coordinatorLayout.TopView != null && _coordinatorLayout.TopView.Height > 0)
            {
                if (_coordinatorLayout.TopView.Height < 86)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TopLabel.IsVisible = true;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TopLabel.IsVisible = false;
                    });
                }
            }
        }
    }
}

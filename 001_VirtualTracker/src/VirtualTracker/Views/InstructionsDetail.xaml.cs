/*
 * Shows the detail page for one task's instructions, using a collapsing coordinator layout whose
 * header can shrink as the list scrolls. The constructor builds the page and its row templates,
 * and each appearance reads query parameters from the current Shell route, loads and binds the
 * instructions, sizes the header from the title length and logs a telemetry event. Checkbox
 * handlers send instruction status changes to the view model, link taps open URLs, and the scroll
 * and expansion handlers show the compact top label once the header has shrunk.
 */
using System;
using System.Collections.Generic;
using System.Web;
using VirtualTracker.Services;

using Xamarin.Forms;

using VirtualTracker.ViewModels;
using VirtualTracker.Models;
using VirtualTracker.Helpers;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Enums;
using CoordinatorLayout.XamarinForms;
using Xamarin.Essentials;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused on every appearance; it becomes the binding
        /// context only after its instructions are bound.
        /// </summary>
        private InstructionsDetailViewModel screenDetailViewModel;
        private bool _isScrolled;

        public InstructionsDetail()
        {
            InitializeComponent();
            // The page binds to itself until OnAppearing replaces the context with the view model.
            BindingContext = this;
            NavigationPage.SetHasNavigationBar(this, false);
            screenDetailViewModel = new InstructionsDetailViewModel();

            _coordinatorLayout.BackgroundColor = Color.FromHex("#3363aa");

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            tapGestureRecognizer.Tapped += WarningAlert_Tapped;

            warningAlert.GestureRecognizers.Add(tapGestureRecognizer);
            // Runs after InitializeComponent because it reads template resources declared in the
            // XAML.
            UseInstructionTemplates();
            WatchSections(screenDetailViewModel);
            AssignLocalizedText();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            Refresh();
            if (screenDetailViewModel == null)
            {
                return;
            }

            // Any failure while reading route parameters is logged here, so the binding step below
            // still runs.
            try
            {
                var location = Shell.Current?.CurrentState?.Location?.OriginalString;
                if (location != null && location.Contains("?"))
                {
                    // For a route like "detail?id=5", the text after the first '?' is parsed as a
                    // query string.
                    var navigationParams = location.Split(new[] { '?' }, StringSplitOptions.RemoveEmptyEntries)[1];
                    var additionalProperties = HttpUtility.ParseQueryString(navigationParams);

                    screenDetailViewModel.GetInstructions(additionalProperties);
                }
            }
            catch (Exception ex)
            {
                AppCenterLogger.TrackError(ex);
            }

            try
            {

                // IsBusy is cleared in the finally block whether binding succeeds or fails.
                screenDetailViewModel.IsBusy = true;

                screenDetailViewModel.BindInstructionsToView();
                BindingContext = screenDetailViewModel;

                // Checkbox events are acted on only from here on, so checkboxes that change while
                // instructions are being bound do not trigger status updates.
                screenDetailViewModel.IsDataLoaded = true;

                // Longer titles get a taller header: a 30-character title is over 23 but not over
                // 38, so the header is capped at 0.36 of the height.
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

                // The snap height matches the maximum, so the header snaps back to its full size.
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
                // A binding failure alerts the user and is reported with the candidate number,
                // rather than ending the page.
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
            // Clearing the view model flag as well as hiding the alert keeps the two in step if
            // the view is bound again.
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
            if (!(((BindableObject)sender).BindingContext is TaskInstruction data))
            {
                TitleLink_Tapped(sender, e);
                return;
            }
            // The URL, title and event name go into shared AppUtilities state before the route is
            // opened, rather than as route parameters.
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

        private void UseInstructionTemplates()
        {
            // The base template is put in Resources before the selector's templates below are
            // created.
            Resources["instructionBaseTemplate"] = CreateInstructionBaseTemplate();
            var selector = (InstructionDataTemplateSelector)Resources["instructionDataTemplateSelector"];
            selector.InstructionCheckboxTemplate = new DataTemplate(LoadInstructionTemplate);
            selector.InstructionCheckboxWithMapTemplate = (DataTemplate)Resources["screeningInstructionsItem"];
            selector.InstructionCheckboxWithFormTemplate = new DataTemplate(CreateInstructionItemView);
            selector.InstructionInformationTemplate = CreateInstructionItemTemplate();
            selector.InstructionLockTemplate = CreateLockedInstructionTemplate();
            selector.InstructionContentTemplate = new DataTemplate(new InstructionItemTemplate { root = this }.LoadDataTemplate);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so this page can be left only
            // through the close tap, which pops it.
            return true;
        }


        async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var context = ((BindableObject)sender).BindingContext;
            if (context is ScreeningInstructionResponse)
            {
                ScreeningInstruction_CheckedChanged(sender, e);
                return;
            }
            if (context is InstructionStep)
            {
                InstructionStep_CheckedChanged(sender, e);
            }
            // Steps do not return early, so after the step handler runs, the update below also
            // runs when the data is loaded.
            if (screenDetailViewModel?.IsDataLoaded == true)
            {
                TaskInstruction data = (TaskInstruction)context;
                data.InstructionStatus = e.Value;
                await screenDetailViewModel.UpdateStatusCommandExecuted(data);
            }
        }

        private void _coordinatorLayout_ExpansionEventHandler(object sender, ExpansionEventArgs e)
        {
            // Nothing changes while there is no top view or it has not been measured yet (height
            // 0).
            if (_coordinatorLayout.TopView != null && _coordinatorLayout.TopView.Height > 0)
            {
                // A header under 86 units tall, for example 60, shows the compact top label; at
                // 120 the label is hidden.
                if (_coordinatorLayout.TopView.Height < 86)
                {
                    // Visibility is always set through the main thread dispatcher.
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
            // Uses the same height rule as the expansion handler, so the label stays correct
            // whether the header moves by scrolling or by expanding.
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

/*
 * Shows a task's instructions as a list of checkboxes and lets the user tick them off, open the
 * task address in a maps app, and dismiss a due-date warning by swiping. When the page appears,
 * the view model loads and binds the instructions, and only then sets IsDataLoaded. The checkbox
 * handler checks that flag before saving anything. Page views and exits are reported as telemetry
 * events, and binding failures are sent to App Center Crashes.
 */
using System;
using System.Collections.Generic;
using VirtualTracker.Enums;
using VirtualTracker.Models;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Helpers;

namespace VirtualTracker.Views
{
    public partial class ScreeningDetail : ContentPage
    {
        private InstructionsDetailViewModel screenDetailViewModel;
        public ScreeningDetail()
        {
            InitializeComponent();
            screenDetailViewModel = new InstructionsDetailViewModel();
            // Runs after InitializeComponent, so this value replaces whatever the XAML put under
            // the same resource key.
            Resources["instructionCheckboxItemTemplate"] = LoadDataTemplate();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // This call sits outside the try block, so an exception from it is not caught or
            // tracked by the handler below.
            await screenDetailViewModel.ScreenDetailsViewAppearing();
            try
            {
                screenDetailViewModel.IsBusy = true; // showing the busy indicator

                //Binding with view model
                await screenDetailViewModel.BindInstructionsToView();
                // The binding context is set only after the instructions are loaded, so the page
                // never binds to an empty view model.
                BindingContext = this.screenDetailViewModel;
                // Checkbox events raised while bound values are first applied arrive before this
                // flag is true, so CheckBox_CheckedChanged skips them instead of saving them.
                screenDetailViewModel.IsDataLoaded = true; // has the data been loaded

                // If CurrentTask is null, both values are stored as null.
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
                // On failure the candidate number is attached to the crash report so the error can
                // be matched to a user.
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
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            // Uses the same task keys as the view event, so entering and exiting the page can be
            // matched up.
            properties.Add("TaskId", screenDetailViewModel.CurrentTask?.Id.ToString());
            properties.Add("TaskName", screenDetailViewModel.CurrentTask?.Name);
            screenDetailViewModel.TrackEvent(TelemetryEventName.TaskInstructions, TelemetryAction.ExitScreen, properties);
        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so it never pops this page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (screenDetailViewModel.IsDataLoaded)
            {
                var checkBox = sender as CheckBox;
                // The checkbox's binding context is the TaskInstruction item from the list
                // template, so the cast depends on that template.
                var taskInstruction = (TaskInstruction)checkBox.BindingContext;
                // The new checked value is written to the item before it is saved.
                taskInstruction.InstructionStatus = e.Value;
                await screenDetailViewModel.UpdateStatusCommandExecuted(taskInstruction);
            }


        }
        void MapPin_Clicked(object sender, EventArgs e)
        {
            string uri = "";
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The escaped address goes into the daddr parameter, which asks the maps app for
                // directions to it. A null address becomes an empty string.
                uri = "http://maps.apple.com/?daddr=" + Uri.EscapeDataString(screenDetailViewModel.Address ?? "");
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                uri = "http://maps.google.com/?daddr=" + Uri.EscapeDataString(screenDetailViewModel.Address ?? "");
            }
            Device.OpenUri(new Uri(uri));
        }
        void OnCanvasViewPaintSurface(object sender,
                                      SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs args)
        {
            SkiaSharp.SKImageInfo info = args.Info;
            SkiaSharp.SKSurface surface = args.Surface;
            SkiaSharp.SKCanvas canvas = surface.Canvas;

            // Clearing the canvas on each paint keeps earlier frames from showing through.
            canvas.Clear();

            // The stroke is dashed: 20 units drawn, then 20 left blank, starting 20 units into the
            // pattern.
            SkiaSharp.SKColor.TryParse("#00338e", out var color);
            using SkiaSharp.SKPathEffect dash = SkiaSharp.SKPathEffect.CreateDash(new float[] { 20, 20 }, 20);
            using SkiaSharp.SKPaint paint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.Stroke,
                Color = color,
                StrokeWidth = 5,
                StrokeCap = SkiaSharp.SKStrokeCap.Butt,
                PathEffect = dash
            };

            using SkiaSharp.SKPath squarePath = new SkiaSharp.SKPath();
            squarePath.MoveTo(0, 0);
            squarePath.LineTo(info.Width, 0);
            // Each MoveTo begins a new stroke, so all four edges are drawn as separate lines, not
            // one closed shape.
            squarePath.MoveTo(info.Width, 0);
            squarePath.LineTo(info.Width, info.Height);
            squarePath.LineTo(0, info.Height);
            squarePath.MoveTo(0, 0);
            squarePath.LineTo(0, info.Height);
            canvas.DrawPath(squarePath, paint);
        }
        private void SwipeGestureRecognizer_Swiped(object sender, SwipeEndedEventArgs e)
        {
            // Clears the flag as well as hiding the banner, so other code reading the flag sees
            // the warning as dismissed.
            warningAlert.IsVisible = false;
            instructionLabel.IsVisible = true;
            screenDetailViewModel.DueDateWarningAlert = false;


        }

      

        
    }
}

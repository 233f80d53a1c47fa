/*
 * Shows a detail page for one digital access tool: the tool object itself is the binding context,
 * while a separate view model loads data, holds the busy flag, logs a screen-view event and shows
 * alerts. Each time the page appears it reloads, and tapping the gesture pops back.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DigitalAccessDetail : ContentPage
    {
        readonly DigitalAccessViewModel viewModel;
        public DigitalAccessDetail(DigitalAccessTool digitalAccess)
        {
            InitializeComponent();
            viewModel = new DigitalAccessViewModel();
            // The page binds to the passed tool, not to viewModel, so XAML bindings read the
            // tool's properties.
            this.BindingContext = digitalAccess;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                viewModel.IsBusy = true;
                await viewModel.LoadData();
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("ScreenName", "In Digital Access Screen");
                viewModel.TrackEvent(TelemetryEventName.DigitalAccess, TelemetryAction.ScreenViewed, properties);
            }
            catch (Exception ex)
            {
                // The alert is shown only when the connectivity check returns true; the error is
                // reported either way.
                if (viewModel.CheckNetworkConnectivity())
                {
                    viewModel.AlertMessage();
                }
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("DigitalAccessView", "Binding Error");
                properties.Add("CandidateNumber", AppUtilities.Candidate.CandidateNumber);
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                // Runs after success or failure, so the busy flag is cleared even when loading
                // throws.
                viewModel.IsBusy = false;
            }
        }
        async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            await this.Navigation.PopAsync();
        }
    }
}

/*
 * Shows a full-screen carousel of tour slides with chevron buttons, and replaces the app's main
 * page with a Walkthrough page at the last slide or on skip. The constructor creates the view
 * model and reports setup failures to App Center with the candidate's numbers. Slides are loaded
 * and bound each time the page appears.
 */
using System;
using System.Collections.Generic;
using VirtualTracker.Helpers;
using VirtualTracker.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppTour : ContentPage
	{
        AppTourViewModel appTourViewModel;
		public AppTour()
		{
			InitializeComponent();
            try
            {
                NavigationPage.SetHasNavigationBar(this, false);
                appTourViewModel = new AppTourViewModel();
                // IsBusy is reset to false in the finally block, so it ends false once
                // construction finishes, whether or not it failed.
                appTourViewModel.IsBusy = true;
            }
            catch (Exception ex)
            {
                // If the view model constructor itself threw, the field is still null, so no alert
                // appears and only the error is tracked.
                appTourViewModel?.AlertMessage();
                var errorAttributes = new Dictionary<string, string>();
                errorAttributes.Add("AppTour", "Binding Error");
                errorAttributes.Add("CandidateNumber", AppUtilities.Candidate?.CandidateNumber?.ToString());
                errorAttributes.Add("RequisitionNumber", AppUtilities.Candidate?.RequisitionNumber?.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorAttributes);
            }
            finally
            {
                if (appTourViewModel != null)
                    appTourViewModel.IsBusy = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            appTourViewModel?.LoadAppTourSlidesData();
            // The binding context is set after the slides load, on every appearance.
            BindingContext = appTourViewModel;
        }

        private void LeftChevronIconClicked(object sender, EventArgs e)
        {
            appTourCarousal.Position = appTourCarousal.Position - 1;
        }

        void OnSwipePositionChanged(System.Object sender, Xamarin.Forms.PositionChangedEventArgs e)
        {
            if (e.CurrentPosition == 0)
            {
                // The left chevron is hidden on the first slide and shown only when moving
                // forward, so a backward swipe to a later slide leaves it unchanged.
                leftChevronSvgIcon.IsVisible = false;
            }
            else
            {
                if (e.CurrentPosition > e.PreviousPosition)
                {
                    leftChevronSvgIcon.IsVisible = true;
                }
            }
        }

        private void RightChevronIconClicked(object sender, EventArgs e)
        {
            // With 4 slides the last index is 3, so a tap at position 3 opens the Walkthrough
            // instead of advancing.
            int lastItemPosition = appTourViewModel.AppTourSlide.Count - 1;
            if (appTourCarousal.Position < lastItemPosition)
            {
                appTourCarousal.Position = appTourCarousal.Position + 1;
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new Walkthrough());
                appTourCarousal.Position = 0;
            }
        }

        private void SkipTourClicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new Walkthrough());
            appTourCarousal.Position = 0;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the tour cannot be left that
            // way.
            return true;
        }
    }
}

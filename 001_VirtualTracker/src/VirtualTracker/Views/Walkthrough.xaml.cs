using System;
using System.Collections.Generic;
using VirtualTracker.Helpers;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    /// <summary>
    /// Walkthrough screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Walkthrough : ContentPage
    {
        #region Private variables
        /// <summary>
        /// The walkthrough view model.
        /// </summary>
        private WalkthroughViewModel walkthroughViewModel;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Walkthrough" /> class.
        /// </summary>
        public Walkthrough()
        {
            InitializeComponent();
            try
            {
                NavigationPage.SetHasNavigationBar(this, false);
                walkthroughViewModel = new WalkthroughViewModel();
                walkthroughViewModel.IsBusy = true;
                BindingContext = walkthroughViewModel;
            }
            catch (Exception e)
            {
                walkthroughViewModel.AlertMessage();
                // Tags the crash report with this view and the current candidate's number so
                // errors can be traced per candidate.
                var data = new Dictionary<string, string>
                {
                    { "SupportView", "Binding Error" },
                    { "CandidateNumber",  AppUtilities.Candidate.CandidateNumber }
                };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, data);
            }
            finally
            {
                // Runs whether setup succeeded or threw, so IsBusy stays true only while the
                // constructor runs.
                walkthroughViewModel.IsBusy = false;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// BTNs the next clicked -  event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args</param>
        void BtnNext_Clicked(object sender, EventArgs e)
        {
            carouselViewControl.Position = carouselViewControl.Position + 1;
        }

        /// <summary>
        /// Called when back button is pressed.
        /// </summary>
        /// <returns><c>true</c>, if back button pressed was attributed, <c>false</c> otherwise.</returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the walkthrough cannot be left
            // this way. Together with the hidden navigation bar, this gives the page no way back.
            return true;
        }
        #endregion

        #region private method
        /// <summary>
        /// Ons the play pause button clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event args</param>
        private void OnPlayPauseButtonClicked(object sender, EventArgs args)
        {
            var button = sender as Button;
            if (button != null)
            {
                // The button's BindingContext must be the VideoPlayer it controls. Any other
                // context makes the click a no-op.
                var player = button.BindingContext as Controls.VideoPlayer;
                if(player != null)
                {
                    // Only Playing and Paused are toggled. Any other status leaves the player as
                    // it is.
                    if (player.Status == Controls.VideoStatus.Playing)
                    {
                        player.Pause();
                    }
                    else if (player.Status == Controls.VideoStatus.Paused)
                    {
                        player.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Stop button click handler; does nothing.
        /// </summary>
        /// <param name="sender">Middle Button.</param>
        /// <param name="args">Event arguments.</param>
        private void OnStopButtonClicked(object sender, EventArgs args)
        {
        }
        #endregion
    }
}

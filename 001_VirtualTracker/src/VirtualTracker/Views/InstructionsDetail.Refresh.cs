/*
 * Handles the instructions page's warning alert, page reload and scroll-driven title. Tapping the
 * alert starts syncing the current task and keeps the alert hidden until the sync finishes.
 * Reloading makes this page the application's main page. The scroll handler shows MainLabel's text
 * in TopLabel while the layout is expanded or expanding, and clears it while collapsed or
 * collapsing.
 */
using System;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;
using VirtualTracker.Models;
using VirtualTracker.Controls;
using Xamarin.Forms.Maps;
using VirtualTracker.Helpers;
using System.Threading.Tasks;
using VirtualTracker.Services;
using Xamarin.Forms.PlatformConfiguration;
using Microsoft.Extensions.DependencyInjection;
using CoordinatorLayout.XamarinForms;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {
        private async void WarningAlert_Tapped(object sender, EventArgs e)
        {

            // Throws if BindingContext is not an InstructionsDetailViewModel.
            var viewModel = (InstructionsDetailViewModel)BindingContext;
            var syncTask = viewModel.SyncingCurrentTask();

            // Every 100 ms until the sync ends, the hide is posted to the main thread again, so
            // anything that re-raises the alert mid-sync is undone.
            while (!syncTask.IsCompleted)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    viewModel.WarningAlert = false;
                });
                await Task.Delay(100);
            }
            
            // A final hide after completion covers the case where the sync finished before the
            // loop ran.
            Device.BeginInvokeOnMainThread(() =>
            {
                viewModel.WarningAlert = false;
            });
        }

        public async void RefreshCurrentPage()
        {
            await ChangePageAsync(this);
        }

        public async Task ChangePageAsync(ContentPage page)
        {
            // Nothing here is awaited, so the page swap completes before the returned task does.
            Application.Current.MainPage = page;
        }

        public void Refresh()
        {
            _coordinatorLayout.UpdateTopView(TopLabel, MainLabel);
        }

        void _coordinatorLayout_ScrollTitleHandler(object sender, ScrollEventArgs e)
        {
            if (_coordinatorLayout.State == CoordinatorLayoutState.Expanded || _coordinatorLayout.State == CoordinatorLayoutState.Expanding)
            {
                // Comparing first skips setting Text when it already matches.
                if (TopLabel.Text != MainLabel.Text)
                    TopLabel.Text = MainLabel.Text;
            }
            else if (_coordinatorLayout.State == CoordinatorLayoutState.Collapsed || _coordinatorLayout.State == CoordinatorLayoutState.Collapsing)
            {
                if (TopLabel.Text != string.Empty)
                    TopLabel.Text = string.Empty;           
            }
        }
    }
}

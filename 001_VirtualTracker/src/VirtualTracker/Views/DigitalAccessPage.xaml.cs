/*
 * Loads and shows digital access tools, starting bound to a passed-in tool and rebinding to a
 * freshly loaded view model each time the page appears. Load failures are reported to crash
 * tracking with the candidate number, and an alert is shown when the connectivity check passes.
 * Tapping an image opens its tool's detail page.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.Services;
using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DigitalAccessPage : ContentPage
	{
		DigitalAccessViewModel viewModel;

		public DigitalAccessPage() : this(null)
		{
		}

		public DigitalAccessPage(DigitalAccessTool digitalAccess)
		{
			InitializeComponent();
			viewModel = new DigitalAccessViewModel();

			// The page stays bound to this tool, which is null from the parameterless constructor,
			// until OnAppearing replaces it.
			this.BindingContext = digitalAccess;

		}
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				viewModel.IsBusy = true;
				await viewModel.LoadData();
				// Rebinding happens only after LoadData succeeds, so a failed load keeps the
				// earlier context.
				this.BindingContext = viewModel;
				Dictionary<string, string> eventDetail = new Dictionary<string, string>() {
					{ "ScreenName", "In Digital Access Screen" },
				};
				viewModel.TrackEvent(TelemetryEventName.DigitalAccess, TelemetryAction.ScreenViewed, eventDetail);
			}
			catch (Exception ex)
			{
				if (viewModel.CheckNetworkConnectivity())
				{
					viewModel.AlertMessage();
				}

				var exceptionParams = new Dictionary<string, string> {
						{"DigitalAccessView", "Binding Error"},
						{"CandidateNumber", AppUtilities.Candidate.CandidateNumber}
				};
				Crashes.TrackError(ex, exceptionParams);
			}
			finally
			{
				// Clearing IsBusy in finally ends the busy state whether loading succeeded or
				// threw.
				viewModel.IsBusy = false;
			}

		}

		async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			DigitalAccessTool model = (sender as SvgCachedImage).BindingContext as DigitalAccessTool;
			await Shell.Current.Navigation.PushAsync(new DigitalAccessDetail(model), false);
		}
		async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
		{
			// Returns to the previous page on the current navigation stack.
			await Navigation.PopAsync();
		}
	}
}

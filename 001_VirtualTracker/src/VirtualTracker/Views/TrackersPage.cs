/*
 * Modal page that lists the trackers fetched from the API, one label each, with a button that
 * closes it.
 */
using System.Linq;
using VirtualTracker.API;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public class TrackersPage : ContentPage
    {
        private readonly StackLayout _trackers = new StackLayout();

        public TrackersPage()
        {
            Title = "Trackers";
            var close = new Button { Text = "Close" };
            close.Clicked += async (s, e) => await Navigation.PopModalAsync();
            Content = new StackLayout { Children = { new Label { Text = "Trackers" }, _trackers, close } };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance; the rows are cleared after the await, so each refetch
            // replaces them instead of appending.
            var response = await VirtualTrackerApi.Instance.GetTrackers();
            _trackers.Children.Clear();
            foreach (var tracker in response?.Trackers ?? Enumerable.Empty<API.Responses.TrackersResponse.Tracker>())
            {
                // One line per tracker: its name, then its controllers joined by commas, e.g.
                // "Arm: Left, Right".
                _trackers.Children.Add(new Label { Text = $"{tracker.Name}: {string.Join(", ", tracker.Controllers)}" });
            }
        }
    }
}

/*
 * Gives the instruction detail page a separator template; each use builds a new BoxView half a
 * unit high, pinned to the bottom of its cell.
 */
namespace VirtualTracker.Views
{
    using System.Net.Http;
    using Microsoft.AppCenter.Analytics;
    using Newtonsoft.Json;
    using VirtualTracker.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class InstructionsDetail : ContentPage
    {
        private DataTemplate CreateSeparatorTemplate()
        {
            return new DataTemplate(() =>
            {
                var separator = new BoxView
                {
                    HeightRequest = 0.5,
                    HorizontalOptions = LayoutOptions.Fill
                };

                object color;
                // Looks up "Separator" on the page first, then on the application; when neither
                // has it, the BoxView keeps its default color.
                if ((Resources != null && Resources.TryGetValue("Separator", out color))
                    || (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("Separator", out color)))
                {
                    separator.BackgroundColor = (Color)color;
                }

                separator.VerticalOptions = LayoutOptions.End;
                return separator;
            });
        }
    }
}

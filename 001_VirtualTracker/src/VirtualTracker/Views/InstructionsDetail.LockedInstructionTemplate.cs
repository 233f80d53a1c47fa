/*
 * Builds the row template for a locked instruction as a two-column grid. A lock icon sits in the
 * 40-unit left column, and the instruction content fills the right column. A separator sits in the
 * right column's 20-unit bottom row. The content and separator views get their look from control
 * templates found by key through FindStaticResource.
 */
using FFImageLoading.Svg.Forms;
using VirtualTracker.Helpers;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {
        private DataTemplate CreateLockedInstructionTemplate()
        {
            // The factory lambda runs once for each row the template creates, so every item gets
            // its own grid and child views rather than sharing them.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = new GridLength(20) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(40) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var lockIcon = new SvgCachedImage
                {
                    Margin = new Thickness(0, 3, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 24,
                    Aspect = Aspect.AspectFit,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter()
                        .ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.ic-small-locked.svg"),
                    VerticalOptions = LayoutOptions.Start
                };
                // With no row or column set, the icon lands in row 0, column 0, the fixed 40-unit
                // column.
                grid.Children.Add(lockIcon);

                var content = new StackLayout
                {
                    Padding = new Thickness(0, 4, 0, 20)
                };
                Grid.SetColumn(content, 1);
                content.Children.Add(new ContentView
                {
                    ControlTemplate = (ControlTemplate)FindStaticResource("instructionBaseTemplate")
                });
                grid.Children.Add(content);

                var separator = new ContentView
                {
                    ControlTemplate = (ControlTemplate)FindStaticResource("instructionSeparatorTemplate")
                };
                Grid.SetColumn(separator, 1);
                // Row 1 is the fixed 20-unit row, which keeps the separator below the star-sized
                // content row.
                Grid.SetRow(separator, 1);
                grid.Children.Add(separator);

                return grid;
            });
        }

        /// <summary>
        /// Page resources are searched before application resources, so a page-level entry
        /// overrides an application-level one with the same key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}

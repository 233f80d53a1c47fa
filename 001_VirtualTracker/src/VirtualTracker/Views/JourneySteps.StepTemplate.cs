/*
 * Builds, in code, the row layout that a list on the JourneySteps page uses for each journey step,
 * and resolves its styles and converters by key. CreateJourneyStepTemplate returns a DataTemplate
 * whose factory creates a new view tree per row: an icon column on the left and a framed card with
 * the step name, due date and an optional read time, all bound to properties of the row's item.
 * Tapping the card passes that item to a command read from the binding context of journey.
 * FindResource checks the page's resources first, then the application's.
 */
using Xamarin.Forms;

using FFImageLoading.Svg.Forms;

namespace VirtualTracker.Views
{
    public partial class JourneySteps : ContentPage
    {
        private DataTemplate CreateJourneyStepTemplate()
        {
            // The factory runs each time the list needs a new cell, so every control is created
            // inside it and no view is shared between rows.
            return new DataTemplate(() =>
            {
                var root = new Grid
                {
                    Margin = new Thickness(0, 5, 0, 15)
                };
                // Two auto-height rows, which both the icon column and the frame span; column 0 is
                // fixed at 60 units and column 1 takes the remaining width.
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var icon = new SvgCachedImage
                {
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The icon source comes from the row item's Icon property, so each step can show a
                // different image.
                icon.SetBinding(SvgCachedImage.SourceProperty, "Icon");

                var iconHolder = new ContentView
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 20,
                    Content = icon
                };

                var iconStack = new StackLayout();
                iconStack.Children.Add(iconHolder);

                var iconColumn = new ContentView
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Content = iconStack
                };
                // Spanning both rows lets the icon centre against the full height of the card
                // rather than just the name row.
                Grid.SetRowSpan(iconColumn, 2);
                Grid.SetColumn(iconColumn, 0);
                root.Children.Add(iconColumn);

                var frame = new Frame
                {
                    CornerRadius = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ? 5f : 0f
                };
                Grid.SetColumn(frame, 1);
                Grid.SetRowSpan(frame, 2);

                var content = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var tap = new TapGestureRecognizer();
                // The row's own BindingContext is the step item, so the command is looked up on
                // journey's BindingContext instead, while the "." path sends the step item itself
                // as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CheckListClickedCommand", source: journey));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                content.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("ItemHeaderLabel"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = Device.RuntimePlatform == Device.Android ? LineBreakMode.TailTruncation : LineBreakMode.NoWrap
                };
                // The name is shown through TextTruncationConverter with the string parameter
                // "30".
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindResource("TextTruncationConverter"), converterParameter: "30"));

                var nameHolder = new ContentView
                {
                    VerticalOptions = LayoutOptions.Start,
                    Content = nameLabel
                };
                Grid.SetRow(nameHolder, 0);
                content.Children.Add(nameHolder);

                var details = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The star column gives the due date the spare width, and the auto column keeps
                // the read time at its natural width at the right edge.
                details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetRow(details, 1);

                var dueDateLabel = new Label
                {
                    Margin = new Thickness(0, 5, 10, 5),
                    Style = (Style)FindResource("ItemHeaderCaptionLabel"),
                    LineBreakMode = LineBreakMode.NoWrap,
                    HorizontalOptions = LayoutOptions.Start
                };
                dueDateLabel.SetBinding(Label.TextProperty, "DueDateString");

                var dueDateStack = new StackLayout
                {
                    Padding = new Thickness(0)
                };
                Grid.SetColumn(dueDateStack, 0);
                dueDateStack.Children.Add(dueDateLabel);
                details.Children.Add(dueDateStack);

                var readTimeStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(readTimeStack, 1);
                // Visibility of the whole read-time group, stopwatch included, follows ReadTime
                // through NullToVisibilityConverter with parameter "0".
                readTimeStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReadTime", converter: (IValueConverter)FindResource("NullToVisibilityConverter"), converterParameter: "0"));

                var stopwatch = new SvgCachedImage
                {
                    HeightRequest = 13,
                    HorizontalOptions = LayoutOptions.End,
                    Aspect = Aspect.AspectFit,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.stopwatch-icon.svg"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                readTimeStack.Children.Add(stopwatch);

                var readTimeLabel = new Label
                {
                    Margin = new Thickness(0, 5, 10, 5),
                    Style = (Style)FindResource("ItemHeaderCaptionLabel"),
                    HorizontalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                readTimeLabel.SetBinding(Label.TextProperty, "ReadTime");
                readTimeStack.Children.Add(readTimeLabel);

                details.Children.Add(readTimeStack);
                content.Children.Add(details);

                // The frame is filled after the content grid is complete and is added to column 1
                // of the root.
                frame.Content = content;
                root.Children.Add(frame);

                return root;
            });
        }

        private object FindResource(string key)
        {
            // Resources can be null on a page, so it is checked before lookup; keys missing from
            // the page fall through to the application dictionary.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // A key found in neither dictionary makes this indexer throw, and callers cast the
            // result, so a resource of the wrong type also fails when the row is built.
            return Application.Current.Resources[key];
        }
    }
}

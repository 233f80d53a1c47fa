/*
 * Builds in code the view for one stage of a journey list and returns it, so each call yields a
 * separate tree. The view is a 300-wide grid holding a rounded 150-square frame behind a stack
 * with the step name, a row of two canvas lines around an icon, and the index. Most values come
 * from bindings on the item, and tapping the grid sends the item to a command on the element named
 * "journey". `root` must be set before `LoadDataTemplate` runs, since it supplies that element,
 * the line paint handler and the first place styles are looked up.
 */
namespace VirtualTracker.Views
{
    using FFImageLoading.Forms;
    using FFImageLoading.Svg.Forms;
    using SkiaSharp.Views.Forms;
    using VirtualTracker.Helpers;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class Journey : ContentPage
    {
        internal sealed partial class StageTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Dereferenced for the tap command source, both line paint handlers and style lookup,
            /// so a null value makes `LoadDataTemplate` throw.
            /// </summary>
            internal JourneySteps root;

            internal object LoadDataTemplate()
            {
                var stageGrid = new Grid
                {
                    WidthRequest = 300d
                };

                var tapGestureRecognizer = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // The command is found through the named element's `BindingContext`, not the stage
                // item, because the item is this template's own binding context.
                tapGestureRecognizer.SetBinding(
                    TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SelectedStageChangedCommand", source: root.FindByName<object>("journey")));
                // Path "." passes the whole stage item as the command parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                stageGrid.GestureRecognizers.Add(tapGestureRecognizer);

                var stageFrame = new Frame
                {
                    CornerRadius = 20f,
                    WidthRequest = 150d
                };
                stageFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedColor"));
                stageFrame.HeightRequest = 150d;
                stageFrame.Padding = new Thickness(0d);
                // The frame spans 10 to 160 from the top of the cell, and `outerStack` starts at
                // 55. Both sit in the same grid cell, so the name and line row are drawn over the
                // frame.
                stageFrame.Margin = new Thickness(0d, 10d, 0d, 20d);
                stageFrame.HorizontalOptions = LayoutOptions.Center;
                stageGrid.Children.Add(stageFrame);

                var outerStack = new StackLayout
                {
                    HeightRequest = 230d,
                    WidthRequest = 300d,
                    Margin = new Thickness(0d, 55d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var innerStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var stepNameLabel = new Label();
                stepNameLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                stepNameLabel.HorizontalTextAlignment = TextAlignment.Center;
                stepNameLabel.SetBinding(Label.TextProperty, new Binding("StepName"));
                stepNameLabel.HeightRequest = 40d;
                stepNameLabel.FontAttributes = FontAttributes.None;
                stepNameLabel.WidthRequest = 120d;
                // Values set directly on the label take precedence over the style's setters,
                // whatever the order. So `FontSize` 14 and `FontAttributes.None` win over anything
                // `BaseLabel_Bold` sets for them.
                stepNameLabel.Style = FindStyle("BaseLabel_Bold");
                stepNameLabel.FontSize = 14d;
                stepNameLabel.LineBreakMode = LineBreakMode.WordWrap;
                stepNameLabel.HorizontalOptions = LayoutOptions.Center;
                stepNameLabel.VerticalOptions = LayoutOptions.Start;
                innerStack.Children.Add(stepNameLabel);

                var lineGrid = new Grid();
                // Two star columns share the space left after the fixed 20-unit icon column. For
                // example, a 120-wide row gives 50, 20 and 50.
                lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20d) });
                lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var startLine = new SKCanvasView();
                startLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsStartLine", BindingMode.TwoWay));
                Grid.SetColumn(startLine, 0);
                startLine.HeightRequest = 3d;
                startLine.VerticalOptions = LayoutOptions.Center;
                // Both line canvases use the same paint handler from `root`. They differ only in
                // column, margin and the flag that controls their visibility.
                startLine.PaintSurface += root.OnCanvasViewPaintSurfaceLine;
                lineGrid.Children.Add(startLine);

                var iconContainer = new ContentView
                {
                    HeightRequest = 20d,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(iconContainer, 1);

                var iconGrid = new Grid();

                var stepIcon = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit
                };
                stepIcon.SetBinding(CachedImage.SourceProperty, new Binding("StepIcon"));
                stepIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
                iconGrid.Children.Add(stepIcon);

                // Shares the single cell of `iconGrid` with `stepIcon` and is added after it. When
                // `IsWhiteLock` is true, it is drawn on top of the step icon.
                var lockIcon = new SvgCachedImage();
                lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWhiteLock"));
                lockIcon.HeightRequest = 20d;
                lockIcon.Aspect = Aspect.AspectFit;
                // Unlike the other visuals, the source here is a fixed embedded resource rather
                // than a binding.
                lockIcon.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.locked-white.svg");
                lockIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
                iconGrid.Children.Add(lockIcon);

                iconContainer.Content = iconGrid;
                lineGrid.Children.Add(iconContainer);

                var endLine = new SKCanvasView();
                Grid.SetColumn(endLine, 2);
                endLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLineVisible", BindingMode.TwoWay));
                endLine.Margin = new Thickness(-10d, 0d, 0d, 0d);
                endLine.HeightRequest = 3d;
                endLine.VerticalOptions = LayoutOptions.Center;
                endLine.PaintSurface += root.OnCanvasViewPaintSurfaceLine;
                lineGrid.Children.Add(endLine);

                innerStack.Children.Add(lineGrid);
                outerStack.Children.Add(innerStack);

                var indexLabel = new Label();
                indexLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                indexLabel.Margin = new Thickness(0d, 30d, 0d, 0d);
                indexLabel.SetBinding(Label.TextProperty, new Binding("Index"));
                indexLabel.FontAttributes = FontAttributes.None;
                indexLabel.FontSize = 12d;
                indexLabel.Style = FindStyle("BaseLabel_BookMedium");
                indexLabel.HorizontalOptions = LayoutOptions.Center;
                indexLabel.VerticalOptions = LayoutOptions.End;
                outerStack.Children.Add(indexLabel);

                stageGrid.Children.Add(outerStack);
                return stageGrid;
            }

            /// <summary>
            /// Looks in `root`'s own resources first and falls back to the application dictionary.
            /// The indexer there throws if the key is missing, and the cast throws if the resource
            /// is not a `Style`.
            /// </summary>
            private Style FindStyle(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                {
                    return (Style)value;
                }

                return (Style)Application.Current.Resources[key];
            }
        }
    }
}

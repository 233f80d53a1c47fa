/*
 * Builds the per-step item template for the page's steps list, where each step is a tappable card
 * with a rounded colored tile behind a name label, an icon flanked by two connector lines, and the
 * step index. The constructor hands the view model to AssignVM, which refuses a view model without
 * a race id before creating the template. Every template instance binds its visuals to properties
 * of the step item it is given, while taps are routed to a command reached through another
 * element's BindingContext. SelectedStep reads and writes its value through a BindableProperty.
 */
using System;
using VirtualTracker.Models;
using VirtualTracker.ViewModels;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JourneySteps : ContentPage
    {
        private JourneyViewModel vm;

        public JourneySteps(JourneyViewModel vm) : this()
        {
            this.AssignVM(vm);
        }

        /// <summary>
        /// Registered with two-way binding as the default mode and a null default value, so
        /// SelectedStep returns null until something sets it.
        /// </summary>
        public BindableProperty SelectedStepProperty = BindableProperty.Create("SelectedStep", typeof(ChecklistStage), typeof(JourneyViewModel.JourneyStepViewModel), null, BindingMode.TwoWay);

        public ChecklistStage SelectedStep
        {
            get
            {
                return (ChecklistStage)this.GetValue(SelectedStepProperty);
            }
            set
            {
                this.SetValue(SelectedStepProperty, value);
            }
        }

        /// <summary>
        /// Throws before any template is built when RaceId is null, so stepsList keeps whatever
        /// template it had before.
        /// </summary>
        void AssignVM(JourneyViewModel vm)
        {
            if (vm.RaceId == null)
            {
                throw new Exception("Journey steps cannot present without a race id");
            }

            // The factory runs once per realized item, so every control and gesture recognizer
            // here is created anew for each step, and bindings resolve against that step's item.
            this.stepsList.ItemTemplate = new DataTemplate(() =>
            {
                Grid journeyStep = new Grid();
                journeyStep.WidthRequest = 300;
                TapGestureRecognizer tapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                };
                // The path walks through the source element's BindingContext, so the command comes
                // from that context rather than from the step item the card is bound to.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectedStageChangedCommand", source: journey));
                // The "." path passes the whole step item as the command parameter, which lets one
                // shared command tell which step was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                journeyStep.GestureRecognizers.Add(tapGesture);

                // Added to the same cell of journeyStep as outerLayout, so the 150x150 tile sits
                // behind the text and icon rather than beside them.
                Frame circleIcon = new Frame { CornerRadius = 20 };
                circleIcon.WidthRequest = 150;
                circleIcon.SetBinding(VisualElement.BackgroundColorProperty, "SelectedColor");
                circleIcon.HeightRequest = 150;
                circleIcon.Padding = new Thickness(0);
                circleIcon.Margin = new Thickness(0, 10, 0, 20);
                circleIcon.BorderColor = (Color)Application.Current.Resources["TertiaryText"];
                circleIcon.HasShadow = false;
                circleIcon.HorizontalOptions = LayoutOptions.Center;

                journeyStep.Children.Add(circleIcon);

                StackLayout outerLayout = new StackLayout();
                outerLayout.HeightRequest = 230;
                outerLayout.WidthRequest = 300;
                // The 55 top margin pushes the label, icon row and index down so they land over
                // the tile, which itself starts 10 below the top.
                outerLayout.Margin = new Thickness(0, 55, 0, 0);
                outerLayout.HorizontalOptions = LayoutOptions.Center;
                outerLayout.VerticalOptions = LayoutOptions.Center;

                StackLayout innerStackLayoutRow1 = new StackLayout();
                innerStackLayoutRow1.HorizontalOptions = LayoutOptions.Center;
                innerStackLayoutRow1.VerticalOptions = LayoutOptions.Center;

                Label actionTaken = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                actionTaken.SetBinding(Label.TextColorProperty, "TextColor");
                actionTaken.SetBinding(Label.TextProperty, "StepName");
                actionTaken.HeightRequest = 40;
                actionTaken.WidthRequest = 120;
                actionTaken.Style = (Style)Application.Current.Resources["ItemHeaderLabel"];
                actionTaken.LineBreakMode = LineBreakMode.WordWrap;
                actionTaken.HorizontalOptions = LayoutOptions.Center;
                actionTaken.VerticalOptions = LayoutOptions.Start;

                innerStackLayoutRow1.Children.Add(actionTaken);

                Grid outerGrid = new Grid();

                // Columns parse as star, absolute 20 and star, so the icon gets a fixed 20-unit
                // slot and the two lines split the rest of the width evenly.
                outerGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = (GridLength)new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*") });
                outerGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = (GridLength)new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("20") });
                outerGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = (GridLength)new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*") });

                SkiaSharp.Views.Forms.SKCanvasView topLine = new SKCanvasView
                {
                    HeightRequest = 3,
                    VerticalOptions = LayoutOptions.Center
                };
                // Shown only for items whose IsStartLine is true, which gives a step its line to
                // the left of the icon.
                topLine.SetBinding(VisualElement.IsVisibleProperty, "IsStartLine", BindingMode.TwoWay);
                Grid.SetColumn(topLine, 0);

                // Both connector lines share this one paint handler, so they draw the same way and
                // differ only in column, margin and visibility binding.
                topLine.PaintSurface += OnCanvasViewPaintSurfaceLine;

                outerGrid.Children.Add(topLine);

                ContentView content = new ContentView
                {
                    HeightRequest = 20,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(content, 1);

                // Its source comes from the item's StepIcon binding, unlike the lock image, which
                // loads a fixed embedded SVG resource.
                FFImageLoading.Svg.Forms.SvgCachedImage actionTakenIcon = new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                actionTakenIcon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "StepIcon");

                Grid innerGrid = new Grid();

                innerGrid.Children.Add(actionTakenIcon);

                FFImageLoading.Svg.Forms.SvgCachedImage lockImage = new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.locked-white.svg"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Placed in the same innerGrid cell as the step icon, so when IsWhiteLock is true
                // the lock is drawn over that icon in the 20-unit slot.
                lockImage.SetBinding(VisualElement.IsVisibleProperty, "IsWhiteLock");
                innerGrid.Children.Add(lockImage);

                content.Content = innerGrid;

                outerGrid.Children.Add(content);

                SkiaSharp.Views.Forms.SKCanvasView bottomLine = new SKCanvasView
                {
                    Margin = new Thickness(-10, 0, 0, 0),
                    HeightRequest = 3,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(bottomLine, 2);
                // The right-hand line follows IsLineVisible, a separate flag from the left line,
                // so each side can be hidden on its own.
                bottomLine.SetBinding(VisualElement.IsVisibleProperty, "IsLineVisible", BindingMode.TwoWay);
                bottomLine.PaintSurface += OnCanvasViewPaintSurfaceLine;

                outerGrid.Children.Add(bottomLine);

                innerStackLayoutRow1.Children.Add(outerGrid);
                outerLayout.Children.Add(innerStackLayoutRow1);

                Label stepId = new Label
                {
                    Margin = new Thickness(0, 30, 0, 0)
                };
                stepId.SetBinding(Label.TextColorProperty, "TextColor");
                // Shows the item's Index below the icon row, in the same TextColor as the step
                // name.
                stepId.SetBinding(Label.TextProperty, "Index");
                stepId.Style = (Style)Application.Current.Resources["ItemHeaderLabel"];
                stepId.HorizontalOptions = LayoutOptions.Center;
                stepId.VerticalOptions = LayoutOptions.End;

                outerLayout.Children.Add(stepId);

                journeyStep.Children.Add(outerLayout);

                return journeyStep;
            });
        }
    }
}

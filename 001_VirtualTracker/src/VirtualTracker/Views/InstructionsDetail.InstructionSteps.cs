/*
 * Builds each instruction-step row for the page in code and handles checkbox toggles on those
 * steps. A row is a grid with a checkbox two-way bound to the step's Status, a templated body,
 * three read-only detail fields and a separator. The detail fields bind to an explicit source
 * object, not to the row's context. Styles, converters and templates are looked up on the page
 * first and then on the application.
 */
using System;

using Xamarin.Forms;

using VirtualTracker.Models;
using VirtualTracker.Helpers.Messaging;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {
        void InstructionStep_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                var chk = (CheckBox)sender;
                // If the context is not an InstructionStep, item is null and the next line throws;
                // the catch below reports that.
                var item = (chk.BindingContext) as InstructionStep;
                // Checked maps to Completed and unchecked maps to Open, so any other Status value
                // is replaced on the first toggle.
                item.Status = e.Value ? Status.Completed : Status.Open;
                item.UpdateTime = DateTimeOffset.Now;

                // The message is sent after the status and time are set, so subscribers that
                // refresh see the new values.
                MessagingCenter.Send(this, MessagingCenterHelper.RefreshInstructions);
            }
            catch (Exception ex)
            {
                VirtualTracker.Services.AppCenterService.TrackError(ex, "Instruction Checkchanged");
            }
        }

        View CreateInstructionItemView()
        {
            // Rows are body (star), details (auto) and a 2-unit separator. Column 0 is 40 wide and
            // holds the checkbox; column 1 takes the rest.
            var grid = new Grid
            {
                Padding = new Thickness(0, 10, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(2) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var checkBox = new CheckBox
            {
                Style = GetResource<Style>("ActionCheckBox"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Start
            };
            // The path is resolved against the row's inherited BindingContext. The converter turns
            // Status into the bool the checkbox needs and back again, so a tap also writes Status.
            checkBox.SetBinding(CheckBox.IsCheckedProperty,
                new Binding("Status", BindingMode.TwoWay, GetResource<IValueConverter>("InstructionStatusConverter")));
            checkBox.CheckedChanged += CheckBox_CheckedChanged;
            // No row or column is set, so the checkbox sits at row 0, column 0.
            grid.Children.Add(checkBox);

            var body = new StackLayout { Padding = new Thickness(0, 6, 0, 10) };
            Grid.SetColumn(body, 1);
            Grid.SetRow(body, 0);
            body.Children.Add(new ContentView { ControlTemplate = GetResource<ControlTemplate>("instructionBaseTemplate") });
            grid.Children.Add(body);

            var details = new StackLayout { Margin = new Thickness(0, 10, 0, 10) };
            Grid.SetColumn(details, 1);
            Grid.SetRow(details, 1);
            // Each path starts with "BindingContext." because it is read from the screeningDetails
            // object itself, not from the row. Only Title grows to fill height.
            details.Children.Add(CreateDetailField("First Name", "BindingContext.CandidateData.FirstName", screeningDetails, false));
            details.Children.Add(CreateDetailField("Last Name", "BindingContext.CandidateData.LastName", screeningDetails, false));
            details.Children.Add(CreateDetailField("Title", "BindingContext.CandidateData.JobCodeToDisplay", screeningDetails, true));
            grid.Children.Add(details);

            var separator = new ContentView { ControlTemplate = GetResource<ControlTemplate>("instructionSeparatorTemplate") };
            Grid.SetColumn(separator, 1);
            Grid.SetRow(separator, 2);
            grid.Children.Add(separator);

            return grid;
        }

        StackLayout CreateDetailField(string caption, string path, object source, bool fillHeight)
        {
            var field = new StackLayout { Padding = new Thickness(0, 0, 0, 10) };

            field.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = caption,
                Style = GetResource<Style>("ItemBodyLabel")
            });

            var frame = new Frame
            {
                HasShadow = false,
                BorderColor = GetResource<Color>("SecondaryText"),
                WidthRequest = 500,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            if (fillHeight)
            {
                // Keeps a tall field at least 50 high even when its text is empty.
                frame.MinimumHeightRequest = 50;
                frame.VerticalOptions = LayoutOptions.FillAndExpand;
            }

            var value = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Style = GetResource<Style>("ItemBodyLabel"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, -8, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // The explicit source overrides the inherited BindingContext for this label alone.
            value.SetBinding(Label.TextProperty, new Binding(path, source: source));

            frame.Content = value;
            field.Children.Add(frame);

            return field;
        }

        /// <summary>
        /// A key in the page's Resources wins over the same key in the application. If the key is
        /// in neither, the application indexer throws. A value of another type fails the cast.
        /// </summary>
        T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}

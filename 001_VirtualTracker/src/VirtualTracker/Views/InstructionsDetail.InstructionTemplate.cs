/*
 * Builds one instruction row in code: a grid with a checkbox in a narrow left column, content in
 * the right column and a separator in a thin second row. Status, attachment and URL bind to the
 * row's own item, while enabling and both link commands bind through screeningDetails's
 * BindingContext. Resources are looked up on the page first, then on the application.
 */
using Xamarin.Forms;

namespace VirtualTracker.Views
{
	public partial class InstructionsDetail : ContentPage
	{
		object LoadInstructionTemplate()
		{
			// The application indexer is used for the fallback, so a key missing from both
			// dictionaries is not turned into null here.
			object StaticResource(string key) =>
				Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];

			// Pairs with an IsVisible binding on the same flag: while the flag is false,
			// HeightRequest becomes 0 so the hidden section keeps no space, and the setter is
			// undone when the flag turns true.
			DataTrigger CollapseWhenHidden(string path)
			{
				var trigger = new DataTrigger(typeof(StackLayout))
				{
					Binding = new Binding(path),
					Value = false
				};
				trigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d });
				return trigger;
			}

			var linkColor = Color.FromHex("#338AFF");

			// Row 0 sizes to its content and row 1 is a fixed 2 units for the separator; column 0
			// is fixed at 40 for the checkbox and column 1 takes the remaining width.
			var grid = new Grid
			{
				RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = new GridLength(2) } },
				ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(40) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
				Padding = new Thickness(0, 10, 0, 0)
			};

			// Checkbox
			var checkBox = new CheckBox
			{
				Style = (Style)StaticResource("ActionCheckBox"),
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.Start,
			};
			// Two-way, so ticking the box writes back to Status through
			// InstructionStatusConverter.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("Status", BindingMode.TwoWay, (IValueConverter)StaticResource("InstructionStatusConverter")));
			// The path starts with BindingContext because the source is the screeningDetails
			// element itself, not the row item.
			checkBox.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsInstructionsDisable", source: screeningDetails));
			// CheckedChanged fires whenever IsChecked changes, including when the Status binding
			// sets it.
			checkBox.CheckedChanged += CheckBox_CheckedChanged;
			grid.Children.Add(checkBox);

			// Template
			var stackLayout = new StackLayout
			{
				Padding = new Thickness(0, 6, 0, 20)
			};
			Grid.SetColumn(stackLayout, 1);
			stackLayout.Children.Add(new ContentView
				{
					ControlTemplate = (ControlTemplate)StaticResource("instructionBaseTemplate")
				});

			// Attachment
			var attachmentLayout = new StackLayout();
			attachmentLayout.SetBinding(VisualElement.IsVisibleProperty, "IsAttachmentVisible");
			attachmentLayout.Triggers.Add(CollapseWhenHidden("IsAttachmentVisible"));

			var attachmentTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			attachmentTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttachmentLinkClickCommand", source: screeningDetails));
			// "." passes the whole row item to the command, while the URL tap passes only the
			// DescriptionUrl string.
			attachmentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

			var attachmentSpan = new Span { TextColor = linkColor };
			attachmentSpan.SetBinding(Span.TextProperty, "Attachment.FileName");
			attachmentSpan.GestureRecognizers.Add(attachmentTap);

			var fileSizeSpan = new Span { TextColor = Color.Black };
			// A value of "2 MB" is shown as " (2 MB)" after the file name.
			fileSizeSpan.SetBinding(Span.TextProperty, new Binding("Attachment.FileSizeFormatString", stringFormat: " ({0})"));

			attachmentLayout.Children.Add(new Label
				{
					FontSize = 13,
					Margin = new Thickness(0, 0, 0, 10),
					FormattedText = new FormattedString { Spans = { attachmentSpan, fileSizeSpan } }
				});
			stackLayout.Children.Add(attachmentLayout);

			// URL
			var urlLayout = new StackLayout();
			urlLayout.SetBinding(VisualElement.IsVisibleProperty, "IsDescriptionUrlVisible");
			urlLayout.Triggers.Add(CollapseWhenHidden("IsDescriptionUrlVisible"));

			var urlTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			urlTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DescriptionLinkClickCommand", source: screeningDetails));
			urlTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "DescriptionUrl");

			var urlSpan = new Span { TextColor = linkColor };
			urlSpan.SetBinding(Span.TextProperty, "DescriptionUrl");
			urlSpan.GestureRecognizers.Add(urlTap);

			urlLayout.Children.Add(new Label
				{
					FontSize = 13,
					Margin = new Thickness(0, 0, 0, 10),
					FormattedText = new FormattedString { Spans = { urlSpan } }
				});
			stackLayout.Children.Add(urlLayout);

			grid.Children.Add(stackLayout);

			var separator = new ContentView
				{
					ControlTemplate = (ControlTemplate)StaticResource("instructionSeparatorTemplate"),
				};
			Grid.SetColumn(separator, 1);
			// Row 1, column 1 places the separator under the content, leaving the checkbox column
			// empty.
			Grid.SetRow(separator, 1);
			grid.Children.Add(separator);

			return grid;
		}
	}
}

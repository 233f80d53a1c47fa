/*
 * Builds, in code, the visual tree for one task item in the journey list. The layout is a
 * two-column grid: a bound SVG icon on the left, and on the right a card showing the task's
 * truncated name, its due date and an optional read-time badge with a stopwatch icon. Text and
 * icon bindings resolve against the item's own binding context (Icon, Name, DueDateString,
 * ReadTime). The tap command instead comes from the binding context of an element named "journey".
 * Named elements and resources are looked up through parentValues, which must be set before
 * LoadDataTemplate runs. Resource lookup falls back to application resources and throws when a key
 * is missing.
 */
namespace VirtualTracker.Views
{
	using System.Collections.Generic;
	using System.Linq;
	using FFImageLoading.Forms;
	using FFImageLoading.Svg.Forms;
	using Xamarin.Forms;

	public partial class Journey : global::Xamarin.Forms.ContentPage
	{
		internal sealed partial class TaskTemplate
		{
			/// <summary>
			/// Searched in array order; only entries that are Element (for name lookup) or
			/// VisualElement (for resource lookup) take part, and any other entries are skipped.
			/// </summary>
			internal object[] parentValues;
			internal JourneySteps root;

			/// <summary>
			/// Creates a fresh control tree on every call, so items never share controls; throws
			/// KeyNotFoundException if any resource key used below cannot be found.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					Margin = new Thickness(0, 5, 0, 15)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// The icon column has a fixed width of 60 units, and the star column gives the
				// card all remaining width.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var icon = new SvgCachedImage
				{
					HeightRequest = 20,
					Aspect = Aspect.AspectFit,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				icon.SetBinding(CachedImage.SourceProperty, "Icon");

				var iconView = new ContentView
				{
					VerticalOptions = LayoutOptions.Center,
					HeightRequest = 20,
					Content = icon
				};

				var iconStack = new StackLayout();
				iconStack.Children.Add(iconView);

				var iconHolder = new ContentView
				{
					Padding = new Thickness(0, 0, 0, 0),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					Content = iconStack
				};
				// Spanning both rows lets the icon centre vertically against the full height of
				// the card.
				Grid.SetRowSpan(iconHolder, 2);
				Grid.SetColumn(iconHolder, 0);
				grid.Children.Add(iconHolder);

				var card = new Frame
				{
					CornerRadius = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ? 5f : 0f
				};
				Grid.SetColumn(card, 1);
				Grid.SetRowSpan(card, 2);

				var content = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var tap = new TapGestureRecognizer();
				// The command is bound to the BindingContext of the element named "journey", not
				// to the item, so a tap reaches the page's view model.
				tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CheckListClickedCommand", source: FindByName("journey")));
				// The path "." passes the whole item as the command parameter.
				tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				content.GestureRecognizers.Add(tap);

				var nameLabel = new Label();
				// Name text passes through TextTruncationConverter with the parameter "30" before
				// display.
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindResource("TextTruncationConverter"), converterParameter: "30"));
				nameLabel.FontSize = 16;
				nameLabel.TextColor = Color.FromRgb(0, 36, 84);
				nameLabel.Style = (Style)FindResource("SlideHeaderLabel");
				nameLabel.HorizontalTextAlignment = TextAlignment.Start;
				// Android truncates with a trailing ellipsis; other platforms keep the name on one
				// unwrapped line.
				nameLabel.LineBreakMode = Device.RuntimePlatform == Device.Android ? LineBreakMode.TailTruncation : LineBreakMode.NoWrap;

				var nameView = new ContentView
				{
					VerticalOptions = LayoutOptions.Start,
					Content = nameLabel
				};
				Grid.SetRow(nameView, 0);
				content.Children.Add(nameView);

				var details = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetRow(details, 1);
				details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// The due date takes the star column and the read-time badge the auto column, so
				// the badge hugs the right edge.
				details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var dueDateStack = new StackLayout
				{
					Padding = new Thickness(0)
				};
				Grid.SetColumn(dueDateStack, 0);

				var dueDateLabel = new Label
				{
					Margin = new Thickness(0, 5, 10, 5),
					FontAttributes = FontAttributes.Bold,
					FontSize = 11
				};
				dueDateLabel.SetBinding(Label.TextProperty, "DueDateString");
				dueDateLabel.TextColor = (Color)FindResource("navy");
				dueDateLabel.LineBreakMode = LineBreakMode.NoWrap;
				dueDateLabel.HorizontalOptions = LayoutOptions.Start;
				dueDateStack.Children.Add(dueDateLabel);
				details.Children.Add(dueDateStack);

				var readTimeStack = new StackLayout
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0, 0, 0, 0),
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetColumn(readTimeStack, 1);
				// Visibility is derived from ReadTime through NullToVisibilityConverter with the
				// parameter "0"; the stopwatch and label hide together with this stack.
				readTimeStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReadTime", converter: (IValueConverter)FindResource("NullToVisibilityConverter"), converterParameter: "0"));
				readTimeStack.HorizontalOptions = LayoutOptions.End;

				var stopwatch = new SvgCachedImage
				{
					HeightRequest = 13,
					HorizontalOptions = LayoutOptions.End,
					Aspect = Aspect.AspectFit,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				// The stopwatch source is fixed rather than bound, parsed from an
				// embedded-resource URI by FFImageLoading's converter.
				stopwatch.SetValue(CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.stopwatch-icon.svg"));
				readTimeStack.Children.Add(stopwatch);

				var readTimeLabel = new Label
				{
					Margin = new Thickness(0, 5, 10, 5),
					FontAttributes = FontAttributes.Bold,
					FontSize = 11
				};
				readTimeLabel.TextColor = (Color)FindResource("navy");
				readTimeLabel.HorizontalOptions = LayoutOptions.End;
				readTimeLabel.SetBinding(Label.TextProperty, "ReadTime");
				readTimeLabel.LineBreakMode = LineBreakMode.NoWrap;
				readTimeStack.Children.Add(readTimeLabel);

				details.Children.Add(readTimeStack);
				content.Children.Add(details);
				card.Content = content;
				grid.Children.Add(card);
				return grid;
			}

			private object FindByName(string name)
			{
				// Returns the first match in parentValues order, or null when no element finds the
				// name.
				foreach (var element in parentValues.OfType<Element>())
				{
					var found = element.FindByName(name);
					if (found != null)
						return found;
				}
				return null;
			}

			private object FindResource(string key)
			{
				foreach (var element in parentValues.OfType<VisualElement>())
				{
					// Elements whose Resources is null are skipped, and the first element in the
					// list that holds the key wins.
					if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}
				// Application-level fallback; the null check covers the case where no
				// Application.Current exists.
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}

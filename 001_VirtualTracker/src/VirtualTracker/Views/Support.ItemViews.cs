/*
 * Builds in code the item views for the support page's lists, without XAML templates.
 * CreateSupportItemView makes one support entry: a header with a bold title and a logo, a list of
 * contacts, and an information block. It uses CreateContactItemView as the item template for that
 * contacts list. Text and visibility bind to each item's own data, while tap commands bind through
 * the page to the page's BindingContext. LookupResource supplies styles and converters by key,
 * first from the page and then from the application.
 */
using FFImageLoading.Svg.Forms;
using VirtualTracker.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Support : ContentPage
	{
		private View CreateSupportItemView()
		{
			var titleLabel = new Label
			{
				Padding = new Thickness(0),
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0),
				TextColor = Color.FromHex("#002454"),
				FontAttributes = FontAttributes.Bold,
				FontSize = 14
			};
			titleLabel.SetBinding(Label.TextProperty, "Title");
			var detailTap = new TapGestureRecognizer();
			// The binding source is the page itself, so the path reads the page's BindingContext
			// and resolves DetailCommand there rather than on the item. Without source: this the
			// item would have to expose the command.
			detailTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DetailCommand", source: this));
			// The path "." passes the whole item bound to this view as the command parameter, so
			// the page-level command knows which entry was tapped.
			detailTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			titleLabel.GestureRecognizers.Add(detailTap);

			var moreTap = new TapGestureRecognizer();
			moreTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.MoreCommand", source: this));
			// moreTap is attached to the logo further down, so tapping the logo runs MoreCommand
			// with the item, while tapping the title runs DetailCommand.
			moreTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

			var logoImage = new SvgCachedImage
			{
				HeightRequest = 22,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0),
				Aspect = Aspect.AspectFit
			};
			// This binding is declared TwoWay, so a value the image control writes back to
			// SourceProperty would also be pushed into the item's ImageLogo.
			logoImage.SetBinding(SvgCachedImage.SourceProperty, new Binding("ImageLogo", BindingMode.TwoWay));
			logoImage.GestureRecognizers.Add(moreTap);

			var headerLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(16, 18.5, 16, 15),
				Margin = new Thickness(0),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(headerLayout, 0);
			headerLayout.Children.Add(titleLabel);
			headerLayout.Children.Add(logoImage);

			var contactsLayout = new StackLayout
			{
				Padding = new Thickness(16, 0, 16, 0),
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start
			};
			contactsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Contacts");
			// The contacts list shares the IsExpanded flag with expandedLayout, so a collapsed
			// entry shows only its header row.
			contactsLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
			// The DataTemplate calls CreateContactItemView once for each element of Contacts. Each
			// resulting view gets that contact as its BindingContext, so its bindings read contact
			// properties.
			BindableLayout.SetItemTemplate(contactsLayout, new DataTemplate(CreateContactItemView));

			var notificationImage = new SvgCachedImage
			{
				HeightRequest = 30,
				Aspect = Aspect.AspectFit,
				Margin = new Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.icon-task-icon-notification.svg")
			};

			var informationLabel = new Label
			{
				FontSize = 14,
				LineHeight = 1.8,
				Style = (Style)LookupResource("Body_2_grey1"),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				AutomationId = "NoDigitalAccessYet_Desc_Label"
			};
			informationLabel.SetBinding(Label.TextProperty, "Information");
			// The information label is kept in the accessibility tree so screen readers can reach
			// it.
			AutomationProperties.SetIsInAccessibleTree(informationLabel, true);

			var informationContent = new ContentView
			{
				Padding = new Thickness(0),
				Margin = new Thickness(5, 0, 0, 0),
				Content = informationLabel
			};
			Grid.SetRow(informationContent, 1);

			var informationLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(16, 25, 16, 25),
				Margin = new Thickness(0, 0, 0, 0),
				Orientation = StackOrientation.Horizontal
			};
			// The whole information row's visibility comes from Information passed through the
			// NullToVisibilityConverter resource, with "0" as the converter parameter. The row
			// therefore depends both on this value and on the outer IsExpanded flag.
			informationLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Information", converter: (IValueConverter)LookupResource("NullToVisibilityConverter"), converterParameter: "0"));
			informationLayout.Children.Add(notificationImage);
			informationLayout.Children.Add(informationContent);

			var expandedLayout = new StackLayout
			{
				BackgroundColor = Color.FromHex("#FAFAFA"),
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				Spacing = 0
			};
			expandedLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
			expandedLayout.Children.Add(informationLayout);

			var contentLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			contentLayout.Children.Add(headerLayout);
			contentLayout.Children.Add(contactsLayout);
			contentLayout.Children.Add(expandedLayout);

			// This one-unit-high coloured StackLayout draws a divider line under each support
			// entry.
			var separator = new StackLayout
			{
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.EndAndExpand,
				BackgroundColor = Color.FromHex("#D3D5D7")
			};

			var rootLayout = new StackLayout();
			rootLayout.Children.Add(contentLayout);
			rootLayout.Children.Add(separator);
			return rootLayout;
		}

		private View CreateContactItemView()
		{
			var titleLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 14, TextColor = Color.FromHex("#002454") };
			titleLabel.SetBinding(Label.TextProperty, "Title");

			var phoneLabel = new Label { FontSize = 14 };
			phoneLabel.SetBinding(Label.TextProperty, "Phone");
			phoneLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Phone", converter: (IValueConverter)LookupResource("NullToVisibilityConverter")));
			var callTap = new TapGestureRecognizer();
			// As in the support item, source: this makes the command come from the page's
			// BindingContext. Unlike the email tap, the parameter here is only the Phone string,
			// not the whole contact.
			callTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.PhoneCall", source: this));
			callTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Phone");
			phoneLabel.GestureRecognizers.Add(callTap);

			var emailLabel = new Label { FontSize = 14 };
			emailLabel.SetBinding(Label.TextProperty, "Email");
			emailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Email", converter: (IValueConverter)LookupResource("NullToVisibilityConverter")));
			var emailTap = new TapGestureRecognizer();
			emailTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EmailCommand", source: this));
			// The email command receives the whole contact object, not just the address.
			emailTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			emailLabel.GestureRecognizers.Add(emailTap);

			var websiteLabel = new HyperlinkLabel { FontSize = 14, EventName = "Support" };
			websiteLabel.SetBinding(Label.TextProperty, "Website");
			// The same Website value serves as both the displayed text and the link target. Title
			// is passed along with EventName "Support".
			websiteLabel.SetBinding(HyperlinkLabel.UrlProperty, "Website");
			websiteLabel.SetBinding(HyperlinkLabel.TitleProperty, "Title");
			websiteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Website", converter: (IValueConverter)LookupResource("NullToVisibilityConverter")));

			return new StackLayout { Padding = new Thickness(0, 0, 0, 10), Children = { titleLabel, phoneLabel, emailLabel, websiteLabel } };
		}

		private object LookupResource(string key)
		{
			// Page-level resources take precedence. The null check keeps the lookup from failing
			// on a page with no resource dictionary of its own.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			// The ResourceDictionary indexer throws KeyNotFoundException when the key is missing,
			// so every key used above must exist either in the page or in the application
			// resources. This lookup runs each time an item view is built.
			return Application.Current.Resources[key];
		}
	}
}

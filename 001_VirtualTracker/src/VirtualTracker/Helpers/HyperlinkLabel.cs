/*
 * Label that acts as an in-app hyperlink: tapping it stores its Url, Title and telemetry event
 * name in AppUtilities' static properties, then moves the Shell to the InAppBrowser route. The
 * three values are bindable properties, so XAML can bind them per item.
 */
using System;
using VirtualTracker.Enums;
using VirtualTracker.Views;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    public class HyperlinkLabel : Label
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(HyperlinkLabel));
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(HyperlinkLabel));
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(HyperlinkLabel));

        public HyperlinkLabel()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
            {
                // A blank Url makes the tap do nothing, with no state written and no navigation.
                if (string.IsNullOrWhiteSpace(Url))
                    return;
                AppUtilities.InAppBrowserURL = Url;
                AppUtilities.InstructionTitle = Title;
                // A name that is not a TelemetryEventName member, or null, leaves
                // AppUtilities.EventName holding its earlier value.
                if (Enum.TryParse(EventName, out TelemetryEventName eventName))
                    AppUtilities.EventName = eventName;
                await Shell.Current.GoToAsync(nameof(InAppBrowser));
            }) });
        }

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }
    }
}

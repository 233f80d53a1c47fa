/*
 * Builds the control template for an instructions item: a header line with the item's title, then
 * an HTML description below it. The title appears twice in the header, once as a plain label and
 * once as a tappable link span. Which of the two shows depends on the item's TitleUrl.
 * TitleLink_Tapped opens a string taken from the sender's binding context in the system-preferred
 * browser.
 */
using System;
using VirtualTracker.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {


        ControlTemplate CreateInstructionBaseTemplate()
        {
            // The factory runs each time the template is applied, so every templated control gets
            // its own labels and gesture recognizer.
            return new ControlTemplate(() =>
            {
                var content = new StackLayout();
                var header = new StackLayout { Orientation = StackOrientation.Horizontal };

                var titleLabel = new Label();
                // Both labels bind visibility to the same TitleUrl through one converter, with
                // parameters "0" and "1", so the converter alone decides which of the two labels
                // is visible.
                titleLabel.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("BindingContext.TitleUrl",
                    converter: (IValueConverter)FindResource("EmptyStringToBoolConverter"), converterParameter: "0"));
                titleLabel.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.Title"));
                titleLabel.Style = (Style)FindResource("ItemHeaderLabel");
                header.Children.Add(titleLabel);

                var linkLabel = new Label();
                linkLabel.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("BindingContext.TitleUrl",
                    converter: (IValueConverter)FindResource("EmptyStringToBoolConverter"), converterParameter: "1"));
                // The link label takes the templated item as its BindingContext, so the span and
                // its tap handler see the item.
                linkLabel.SetBinding(BindableObject.BindingContextProperty, new TemplateBinding("BindingContext"));
                linkLabel.Style = (Style)FindResource("ItemHeaderLabel");

                var linkSpan = new Span();
                linkSpan.SetBinding(Span.TextProperty, new TemplateBinding("BindingContext.Title"));
                linkSpan.Style = (Style)FindResource("ItemHeaderLinkLabel");
                var linkTap = new TapGestureRecognizer();
                linkTap.Tapped += TapGestureRecognizer_LinkToUrl;
                linkSpan.GestureRecognizers.Add(linkTap);

                var linkText = new FormattedString();
                linkText.Spans.Add(linkSpan);
                linkLabel.FormattedText = linkText;
                header.Children.Add(linkLabel);
                content.Children.Add(header);

                var descriptionLabel = new Label();
                descriptionLabel.Style = (Style)FindResource("ItemBodyLabel");
                // Description is parsed as HTML, so it must be HTML text rather than escaped plain
                // text.
                descriptionLabel.TextType = TextType.Html;
                descriptionLabel.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.Description"));
                content.Children.Add(descriptionLabel);

                return content;
            });
        }

        void TitleLink_Tapped(object sender, EventArgs args)
        {
            // A sender whose BindingContext is not a string gives a null uri here.
            var uri = ((BindableObject)sender).BindingContext as string;
            Browser.OpenAsync(uri, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
    }
}

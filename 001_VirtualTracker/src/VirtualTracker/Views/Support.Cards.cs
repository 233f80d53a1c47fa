/*
 * Builds a shadowed card for the Support page, whose icon and title labels bind to FrontImage and
 * Title on its binding context, followed by a DescriptionTemplate. When the page disappears, a
 * SupportViewModel binding context is disposed before the base handler runs.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using VirtualTracker.ViewModels;
using VirtualTracker.CustomRenderer;
using VirtualTracker.SharedComponents;
using Xamarin.Forms.Internals;
using Plugin.LatestVersion;
using Xamarin.Forms.PlatformConfiguration;

namespace VirtualTracker.Views
{
    public partial class Support : ContentPage
    {
        private View CreateSupportCardView()
        {
            var card = new ContentViewWithShadow();
            card.BorderColor = Color.Gray;
            card.BorderWidth = 12;
            card.CornerRadius = 20;
            card.Shadow = new Shadow
            {
                ShadowOffset = new Size(-2, 2),
                ShadowOpacity = 2,
                ShadowColor = Color.Gray,
                ShadowRadius = 2
            };
            card.AutoParentShadow = false;
            card.AutomaticallyUpdateShadow = false;
            // The style lookup yields null if the resource is not a Style, while the TextColor
            // cast throws unless the application resource is a Color.
            var iconLabel = new Label { Padding = new Thickness(5, 0, 10, 0), Style = this.Resources["LableWithAwesomeBlack"] as Style, FontSize = 16, TextColor = (Color)Application.Current.Resources["TextColor"] };
            // Binding paths resolve against the card's inherited BindingContext, so each card
            // shows the item it is bound to.
            iconLabel.SetBinding(Label.TextProperty, new Binding("FrontImage"));
            var titleLabel = new Label { Padding = new Thickness(5, 0, 10, 0), FontSize = 16, TextColor = (Color)Application.Current.Resources["TextColor"] };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            var description = new DescriptionTemplate();
            description.Margin = new Thickness(15, 0);
            var cardLayout = new StackLayout
            {
                Children = { iconLabel, titleLabel, description },
                Margin=15
            };
            card.Content = cardLayout;
            card.HeightRequest = 200;
            return card;
        }
        protected async override void OnDisappearing()
        {
            if (this.BindingContext is SupportViewModel viewModel)
            {
                viewModel.Dispose();
                // Because the method is async void, the caller resumes here, and
                // base.OnDisappearing runs about 50 ms later; without a SupportViewModel it runs
                // immediately.
                await Task.Delay(50);
            }
            base.OnDisappearing();
        }
    }
}

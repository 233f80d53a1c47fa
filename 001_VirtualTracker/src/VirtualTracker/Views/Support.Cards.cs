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
            var nameLabel = new ContentViewWithShadow();
            nameLabel.BorderColor = Color.Gray;
            nameLabel.BorderWidth = 12;
            nameLabel.CornerRadius = 20;
            nameLabel.Shadow = new Shadow
            {
                ShadowOffset = new Size(-2, 2),
                ShadowOpacity = 2,
                ShadowColor = Color.Gray,
                ShadowRadius = 2
            };
            nameLabel.AutoParentShadow = false;
            nameLabel.AutomaticallyUpdateShadow = false;
            var label1 = new Label { Padding = new Thickness(5, 0, 10, 0), Style = this.Resources["LableWithAwesomeBlack"] as Style, FontSize = 16, TextColor = (Color)Application.Current.Resources["TextColor"] };
            label1.SetBinding(Label.TextProperty, new Binding("FrontImage"));
            var label2 = new Label { Padding = new Thickness(5, 0, 10, 0), FontSize = 16, TextColor = (Color)Application.Current.Resources["TextColor"] };
            label2.SetBinding(Label.TextProperty, new Binding("Title"));
            var data = new DescriptionTemplate();
            data.Margin = new Thickness(15, 0);
            var textCell = new StackLayout
            {
                Children = { label1, label2, data },
                Margin=15
            };
            nameLabel.Content = textCell;
            nameLabel.HeightRequest = 200;
            return nameLabel;
        }
        protected async override void OnDisappearing()
        {
            if (this.BindingContext is SupportViewModel viewModel)
            {
                viewModel.Dispose();
                await Task.Delay(50);
            }
            base.OnDisappearing();
        }
    }
}

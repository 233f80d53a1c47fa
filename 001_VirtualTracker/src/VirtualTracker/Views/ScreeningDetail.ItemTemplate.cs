/*
 * Builds the row template for a list on the screening page: each row pairs a read-only checkbox
 * bound to IsChecked with a label bound to Name. The label's text colour changes while IsChecked
 * is true. Converters for the visibility bindings are looked up by key, first in the page's
 * resources and then in the application's.
 */
using Xamarin.Forms;
using VirtualTracker.Models;
using VirtualTracker.Enums;
using Xamarin.Essentials;
using VirtualTracker.ViewModels;
using Acr.UserDialogs;
using IdentityModel.Client;
using VirtualTracker.Helpers;

namespace VirtualTracker.Views
{
    public partial class ScreeningDetail : ContentPage
    {

        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each row created, so every row gets its own layout,
            // checkbox and label.
            return new DataTemplate(() =>
            {
                // The negative bottom margin pulls each row 20 units into the next, packing the
                // list more tightly.
                var layout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, -20)  //trick
                };

                // Disabled, so the box only shows state and the user cannot toggle it.
                var check = new CheckBox()
                {
                    IsEnabled = false,
                };
                check.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsChecked"));
                check.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsChecked", converter: FindConverter("BoolToVisibilityConverter")));
                layout.Children.Add(check);

                var label = new Label()
                {
                    FontSize = 13,
                    Triggers = {
                                new DataTrigger(typeof(Label)) {
                                    Binding = new Binding("IsChecked"),
                                    Value = true,
                                    Setters = {
                                        new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#002454") }
                                    }
                                }
                                ,

                                   },
                    Margin = new Thickness(-10, 13, 0, 10)


                };
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding("Name", converter: FindConverter("TextToBoolConverter")));



                layout.Children.Add(label);

                return layout;
            });
        }

        private IValueConverter FindConverter(string key)
        {
            object value;
            // Page resources win; if the key exists there but is not a converter, the cast yields
            // null and the application resources are never checked.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }

    }
}

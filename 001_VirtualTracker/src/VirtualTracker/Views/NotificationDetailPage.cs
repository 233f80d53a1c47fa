/*
 * Detail page built in code: four labels bound by property name to the notification opened last in
 * the list.
 */
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public class NotificationDetailPage : ContentPage
    {
        public NotificationDetailPage()
        {
            Title = "Notification";
            // Read once, at construction; if no notification has been opened yet, the context is
            // null and the labels stay empty.
            BindingContext = NotificationPageViewModel.SelectedNotification;
            var title = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, "NotificationTitle");
            var date = new Label { FontSize = 14, TextColor = Color.FromHex("#AAAAAA") };
            // Binds the formatted DateFormatString, not the raw Date.
            date.SetBinding(Label.TextProperty, "DateFormatString");
            var message = new Label { FontSize = 16 };
            message.SetBinding(Label.TextProperty, "NotificationMessage");
            var from = new Label { FontSize = 14 };
            from.SetBinding(Label.TextProperty, "PerformedByName");
            Content = new StackLayout { Padding = new Thickness(17, 24), Children = { title, date, message, from } };
        }
    }
}

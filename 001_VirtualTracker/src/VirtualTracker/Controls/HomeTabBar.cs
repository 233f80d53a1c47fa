using System.Collections.Specialized;
using Xamarin.Forms;

namespace VirtualTracker.Controls
{
    /// <summary>
    /// The home shell's bottom tabs (Support, Journey, Notifications, Profile). A tab without a title gets its name;
    /// the Notifications tab's icon follows the bound view model's NotificationIcon (HomePageViewModel: unread or not).
    /// </summary>
    public class HomeTabBar : TabBar
    {
        private const int NotificationTabIndex = 2;
        private static readonly string[] TabTitles = { "Support", "Journey", "Notifications", "Profile" };

        public static readonly BindableProperty NotificationIconProperty = BindableProperty.Create(nameof(NotificationIcon), typeof(string),
            typeof(HomeTabBar), null, propertyChanged: (bindable, oldValue, newValue) => ((HomeTabBar)bindable).UpdateTabs());

        public HomeTabBar()
        {
            SetBinding(NotificationIconProperty, new Binding("NotificationIcon"));
            if (Items is INotifyCollectionChanged items)
            {
                items.CollectionChanged += (sender, e) => UpdateTabs();
            }
        }

        public string NotificationIcon
        {
            get { return (string)GetValue(NotificationIconProperty); }
            set { SetValue(NotificationIconProperty, value); }
        }

        private void UpdateTabs()
        {
            for (int i = 0; i < Items.Count && i < TabTitles.Length; i++)
            {
                if (string.IsNullOrEmpty(Items[i].Title))
                {
                    Items[i].Title = TabTitles[i];
                }
            }
            if (Items.Count > NotificationTabIndex && !string.IsNullOrEmpty(NotificationIcon))
            {
                Items[NotificationTabIndex].Icon = NotificationIcon;
            }
        }
    }
}

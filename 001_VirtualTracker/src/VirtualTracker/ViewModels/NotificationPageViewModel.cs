/*
 * Loads the candidate's notifications, styles each one by its read state and lists them newest
 * first. Loading and opening both end in UpdateUnreadCount, which counts unread items locally,
 * stores the count and broadcasts it. SubscribeMessageEvents listens for that same broadcast and
 * reloads only when the received count differs from the local one; pair it with
 * UnsubscribeMessageEvents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using Xamarin.Forms;

namespace VirtualTracker.ViewModels
{
    public class NotificationPageViewModel : BaseViewModel
    {
        private ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();
        private bool _hasNotifications;
        private bool _isRefreshing;
        private ICommand _refreshCommand;
        private ICommand _moreCommand;

        public NotificationPageViewModel(bool isRefreshing)
        {
            IsRefreshing = isRefreshing;
        }

        /// <summary>
        /// Static, because NotificationDetailPage is built without arguments and takes its binding
        /// context from here in its constructor; it holds the notification opened last until
        /// another one is opened.
        /// </summary>
        public static Notification SelectedNotification { get; set; }

        public ObservableCollection<Notification> Notifications
        {
            get => _notifications;
            set
            {
                _notifications = value;
                OnPropertyChanged(nameof(Notifications));
            }
        }

        public bool HasNotifications
        {
            get => _hasNotifications;
            set
            {
                _hasNotifications = value;
                OnPropertyChanged(nameof(HasNotifications));
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () =>
        {
            IsRefreshing = true;
            await LoadNotificationsData();
            IsRefreshing = false;
        }));

        public ICommand MoreCommand => _moreCommand ?? (_moreCommand = new Command<Notification>(async notification => await OpenNotification(notification)));

        public async Task LoadNotificationsData()
        {
            // When offline it returns before touching anything, so the previous list and count
            // stay as they were.
            if (!CheckNetworkConnectivity())
                return;
            await WebAPIService.Instance.CheckTimeoutAsync();
            string candidateNumber = LocalStorageHelper.GetValue("CandiateNumber");
            string requisitionNumber = LocalStorageHelper.GetValue("RequisitionNumber");
            // A null response becomes an empty list, so HasNotifications turns false instead of
            // the load failing.
            var list = await WebAPIService.Instance.GetAsync<List<Notification>>($"notifications/candidate/{candidateNumber}/requisition/{requisitionNumber}") ?? new List<Notification>();
            list.ForEach(SetStyle);
            // Each item is styled before sorting; the sort is by Date, descending, so the most
            // recent notification is the first row.
            Notifications = new ObservableCollection<Notification>(list.OrderByDescending(n => n.Date));
            HasNotifications = Notifications.Count > 0;
            await UpdateUnreadCount();
        }

        private async Task OpenNotification(Notification notification)
        {
            if (notification == null)
                return;
            // The server call runs only for unread items, and the local flag, styling and count
            // change only when it returns true; an item that is already read goes straight to
            // navigation.
            if (!notification.IsRead && await WebAPIService.Instance.PutAsync<bool, string>($"notifications/{notification.NotificationId}/read", string.Empty))
            {
                notification.IsRead = true;
                SetStyle(notification);
                await UpdateUnreadCount();
            }
            SelectedNotification = notification;
            TrackEvent(TelemetryEventName.Notifications, TelemetryAction.ScreenViewed, new Dictionary<string, string> { { "Notification", notification.NotificationTitle ?? string.Empty } });
            await Shell.Current.GoToAsync("NotificationDetailPage");
        }

        // The badge, icon and stored count from the list just loaded (no second fetch).
        private async Task UpdateUnreadCount()
        {
            // Counted from the list in memory, e.g. three loaded with one read gives 2, which is
            // stored as the string "2" and sent once as an int and once as a string.
            var unread = Notifications.Count(n => !n.IsRead);
            Notification.UpdateNotificationIcon(unread > 0);
            await LocalStorageHelper.StoreValue("NotificationCount", unread.ToString());
            // This int message also reaches this view model's own subscription, but since the
            // local count equals it, no reload follows.
            MessagingCenter.Send("Onboardme", "notifications", unread);
            MessagingCenter.Send<string>(unread.ToString(), "badge_count");
        }

        private static void SetStyle(Notification notification)
        {
            // Unread rows get the tinted background, dark icon circle and bold text, and read rows
            // the plain ones; only ProximityCheckin uses the task icon, and every other type shows
            // the complete icon.
            notification.BackgroundColor = notification.IsRead ? "#FFFFFF" : "#EEF3FB";
            notification.IconBackgroundColor = notification.IsRead ? "#D3D5D7" : "#003592";
            notification.FontAttributeStyle = notification.IsRead ? "None" : "Bold";
            notification.NotificationIcon = notification.NotificationType == NotificationType.ProximityCheckin
                ? "resource://VirtualTracker.Resources.Icons.icon-task-icon-notification.svg"
                : "resource://VirtualTracker.Resources.Icons.icon-status-icon-complete.svg";
        }

        public void SubscribeMessageEvents()
        {
            MessagingCenter.Subscribe<string, int>(this, "notifications", async (sender, unread) =>
            {
                // A reload happens only when the received count differs from the local unread
                // count, which keeps this view model's own broadcast from looping.
                if (unread != Notifications.Count(n => !n.IsRead))
                    await LoadNotificationsData();
            });
        }

        public void UnsubscribeMessageEvents()
        {
            MessagingCenter.Unsubscribe<string, int>(this, "notifications");
        }
    }
}

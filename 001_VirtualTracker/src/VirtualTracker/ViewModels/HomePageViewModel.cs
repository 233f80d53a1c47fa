/*
 * Keeps the notification bell icon in step with whether unread notifications exist by switching
 * between two image names in response to the Notification.ReloadNotifications event.
 */
using VirtualTracker.Common;
using Microsoft.AppCenter.Analytics;
using VirtualTracker.Helpers;
using VirtualTracker.Validation;
using Microsoft.AppCenter.Crashes;

namespace VirtualTracker.ViewModels
{
    public class HomePageViewModel : BaseViewModel
    {
        #region Properties
        string _notificationIcon;
        public string NotificationIcon
        {
            get => _notificationIcon;
            set
            {
                _notificationIcon = value;
                OnPropertyChanged(nameof(NotificationIcon));
            }
        }
        #endregion
        #region Constructor
        public HomePageViewModel()
        {
            Notification.ReloadNotifications += UpdateNotificationIcon;

            // The initial icon comes from IsNotificationRead, and a true value gives the "on"
            // image.
            NotificationIcon = IsNotificationRead ? "Notification_On.png" : "notification.png";
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the "on" image when hasUnread is true and the plain image otherwise, and assigns
        /// only on a change, so OnPropertyChanged fires only when the icon actually differs. The
        /// handler adds itself and then removes itself around this work, so a call leaves the
        /// subscription count unchanged.
        /// </summary>
        public void UpdateNotificationIcon(bool hasUnread)
        {
            Notification.ReloadNotifications += UpdateNotificationIcon;
            if (hasUnread)
            {
                if (NotificationIcon != "Notification_On.png")
                {
                    NotificationIcon = "Notification_On.png";
                }
            }
            else
            {
                if (NotificationIcon != "notification.png")
                {
                    NotificationIcon = "notification.png";
                }
            }
            Notification.ReloadNotifications -= UpdateNotificationIcon;
        }
        #endregion
    }
}

using System;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Tells listeners (the home shell's notification icon) whether there are unread notifications.
    /// </summary>
    public class UpdateNotificationEventHandler
    {
        public event Action<bool> ReloadNotifications;

        public void UpdateNotificationIcon(bool hasUnread)
        {
            ReloadNotifications?.Invoke(hasUnread);
        }
    }
}

using System.Threading.Tasks;
using Xamarin.Essentials;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// The app's key/value storage (Xamarin.Essentials Preferences, kept on the device).
    /// </summary>
    public static class LocalStorageHelper
    {
        public static Task StoreValue(string key, string value)
        {
            if (value == null)
            {
                Preferences.Remove(key);
            }
            else
            {
                Preferences.Set(key, value);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The stored value, or null when nothing is stored under the key.
        /// </summary>
        public static string GetValue(string key)
        {
            return Preferences.ContainsKey(key) ? Preferences.Get(key, null) : null;
        }

        public static void ClearAll()
        {
            Preferences.Clear();
        }
    }
}

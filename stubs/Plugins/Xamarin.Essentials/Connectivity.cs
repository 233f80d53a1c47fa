// Stand-in for Xamarin.Essentials (Connectivity): Internet unless the phone or a test calls SetNetworkAccess.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess access = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => access;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// SetNetworkAccess has no counterpart in Xamarin.Essentials, where the value comes from
        /// the device's network state.
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess value)
        {
            if (access == value)
                return;
            access = value;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
        }
    }
}

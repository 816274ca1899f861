// Stand-in for Xamarin.Essentials Connectivity: the phone's network state, which the host or a test sets
// with Connectivity.SetNetworkAccess (default: Internet over WiFi). A change raises ConnectivityChanged on
// the UI thread, as Android's connectivity broadcast does.
using System;
using System.Collections.Generic;
using Cydarex.Stubs;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        WiFi = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        static readonly object gate = new object();
        static NetworkAccess access = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess
        {
            get { lock (gate) return access; }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            NetworkAccess == NetworkAccess.None ? new ConnectionProfile[0] : new[] { ConnectionProfile.WiFi };

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Tests: the app's process ends (a restart in the same test process), and its listeners with it.</summary>
        public static void ForgetListeners() => ConnectivityChanged = null;

        /// <summary>Host/tests: the network comes or goes. Raises ConnectivityChanged when the state changes.</summary>
        public static void SetNetworkAccess(NetworkAccess networkAccess)
        {
            lock (gate)
            {
                if (access == networkAccess)
                    return;
                access = networkAccess;
            }
            var args = new ConnectivityChangedEventArgs(networkAccess, ConnectionProfiles);
            UiThread.Post(() => ConnectivityChanged?.Invoke(null, args));
        }
    }
}

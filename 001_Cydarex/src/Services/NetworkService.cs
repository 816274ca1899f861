/*
 * Watches the device's connectivity for changes. On each change it raises one of two events, then
 * passes the online state on to the page factory for broadcasting. Internet access alone counts as
 * online.
 */
using System;
using Xamarin.Essentials;

namespace Cydarex.Services
{
    /// <summary>
    /// Watches the device's connectivity and tells the open pages when it changes
    /// </summary>
    public class NetworkService : INetworkService
    {
        private readonly IPageFactory _pageFactory;

        public event EventHandler<EventArgs> NetworkConnected;
        public event EventHandler<EventArgs> NetworkDisconnected;

        public NetworkService(IPageFactory pageFactory)
        {
            _pageFactory = pageFactory;
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        public bool IsNetworkAvailable => Connectivity.NetworkAccess == NetworkAccess.Internet;

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var isOnline = e.NetworkAccess == NetworkAccess.Internet;

            if (isOnline)
            {
                NetworkConnected?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                NetworkDisconnected?.Invoke(this, EventArgs.Empty);
            }

            // This broadcast runs after either event's handlers, for every change, including
            // changes to a state that still has no internet.
            _pageFactory.BroadcastInternetConnectivityStateChange(isOnline);
        }
    }
}

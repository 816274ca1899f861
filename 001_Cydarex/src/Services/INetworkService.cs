/*
 * Raises connected and disconnected events and reports current network availability.
 */
using System;

namespace Cydarex.Services
{
    public interface INetworkService
    {
        event EventHandler<EventArgs> NetworkConnected;
        event EventHandler<EventArgs> NetworkDisconnected;

        bool IsNetworkAvailable { get; }
    }
}

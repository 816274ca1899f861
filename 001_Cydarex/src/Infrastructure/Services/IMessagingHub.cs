/*
 * Publish-subscribe contract: subscribing by one key or a key list, broadcasting with an optional
 * parameter, and dropping every subscription.
 */
using System.Collections.Generic;

namespace Cydarex.Services
{
    public interface IMessagingHub
    {
        void Subscribe(IMessageSubscriber subscriber, string messageKey);
        void BroadcastMessage(string messageKey, object parameter = null);
        void UnsubscribeAll();
        void Subscribe(IMessageSubscriber subscriber, List<string> messageKeyList);
    }
}

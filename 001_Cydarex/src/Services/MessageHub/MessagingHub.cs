/*
 * Delivers keyed messages to view models on the current navigation stack. Subscribe records which
 * subscriber IDs want which keys, in a static list shared by all instances. BroadcastMessage walks
 * the pages of App.CurrentMainPage's navigation stack and calls OnMessageReceived on each binding
 * context that is registered for the key. Pages outside that stack, such as modal pages, receive
 * nothing even when subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public class MessagingHub : IMessagingHub
    {
        private static List<SubscriberItem> _subscribers = new List<SubscriberItem>();
        public void UnsubscribeAll()
        {
            _subscribers.Clear();
        }

        public void Subscribe(IMessageSubscriber subscriber, string messageKey)
        {
            // Matching is by SubscriberId, not by object, so any later view model that reports the
            // same ID also receives the message. Repeating the same ID and key pair is ignored.
            if (_subscribers.Any(c => c.MessageKey == messageKey && c.Id == subscriber.SubscriberId))
                return;

            SubscriberItem subscriberItem = new SubscriberItem()
            {
                Id = subscriber.SubscriberId,
                MessageKey = messageKey,
                Subsriber = subscriber
            };

            _subscribers.Add(subscriberItem);
        }

        /// <summary>
        /// Runs as async void, so the caller cannot await the handlers or observe their exceptions.
        /// </summary>
        public async void BroadcastMessage(string messageKey, object parameter = default(object))
        {
            var navigation = App.CurrentMainPage.Navigation;
            var tasks = new List<Task>();
            foreach (var page in navigation.NavigationStack)
            {
                var vm = page.BindingContext;
                var subscriberVM = vm as IMessageSubscriber;
                if (subscriberVM != null && CanReceiveMessage(subscriberVM, messageKey))
                {
                    tasks.Add(subscriberVM.OnMessageReceived(messageKey, parameter));
                }
            }

            // Handlers start in stack order and are then awaited together.
            if (tasks.Any())
                await Task.WhenAll(tasks);
        }

        public void Subscribe(IMessageSubscriber subscriber, List<string> messageKeyList)
        {
            foreach (var messageKey in messageKeyList)
            {
                Subscribe(subscriber, messageKey);
            }
        }

        private bool CanReceiveMessage(IMessageSubscriber subscriberVM, string messageKey)
        {
            return _subscribers.Any(c => c.Id == subscriberVM.SubscriberId && c.MessageKey == messageKey);
        }
    }
}

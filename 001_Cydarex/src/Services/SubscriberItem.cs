/*
 * Holds a subscriber with its id and a message key.
 */
namespace Cydarex.Services
{
    public class SubscriberItem
    {
        public string Id { get; set; }
        public IMessageSubscriber Subsriber { get; set; }
        public string MessageKey { get; set; }
    }
}

/*
 * Binds MessageData to the JSON key subscribeToSendMessage2 for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SubscriptionMessageEntity
    {
        [JsonProperty("subscribeToSendMessage2")]
        public MessageData SubscriptionMessageData { get; set; }
    }
}

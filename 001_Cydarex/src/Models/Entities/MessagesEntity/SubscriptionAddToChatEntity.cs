/*
 * Binds ChatData to the JSON key subscribeToAddUserToChat for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SubscriptionAddToChatEntity
    {
        [JsonProperty("subscribeToAddUserToChat")]
        public ChatData SubscriptionChatData { get; set; }
    }
}

/*
 * Binds ChatData to the JSON key subscribeToDeleteUserFromChat, the same payload type as the
 * add-user wrapper.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SubscriptionDeleteFromChatEntity
    {
        [JsonProperty("subscribeToDeleteUserFromChat")]
        public ChatData SubscriptionChatData { get; set; }
    }
}

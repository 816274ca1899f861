/*
 * Binds DeleteChatData to the JSON key subscribeToChatDeleted, the payload type the deleteChat
 * wrapper also uses.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SubscriptionDeletedChatEntity
    {
        [JsonProperty("subscribeToChatDeleted")]
        public DeleteChatData DeletedChatData { get; set; }
    }
}

/*
 * Binds UpdateChatData to the JSON key subscribeToChatEdited, the payload type also used for
 * editChat.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SubscriptionEditedChatEntity
    {
        [JsonProperty("subscribeToChatEdited")]
        public UpdateChatData EditedChatData { get; set; }
    }
}

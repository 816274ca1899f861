/*
 * Binds ChatsData to the JSON key getChatDetails; ChatsEntity uses the same type under getChats.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class ChatsDetailsEntity
    {
        [JsonProperty("getChatDetails")]
        public ChatsData ChatsData { get; set; }
    }
}

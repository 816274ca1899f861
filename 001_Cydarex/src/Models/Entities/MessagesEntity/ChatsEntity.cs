/*
 * Binds ChatsData to the JSON key getChats for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class ChatsEntity
    {
        [JsonProperty("getChats")]
        public ChatsData ChatsData { get; set; }
    }
}

/*
 * Binds ChatData to the JSON key createChat for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class ChatEntity
    {
        [JsonProperty("createChat")]
        public ChatData ChatData { get; set; }
    }
}

/*
 * Binds UpdateChatData to the JSON key editChat for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class EditChatEntity
    {
        [JsonProperty("editChat")]
        public UpdateChatData UpdateChatData { get; set; }
    }
}

/*
 * Binds DeleteChatData to the JSON key deleteChat for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class DeleteChatEntity
    {
        [JsonProperty("deleteChat")]
        public DeleteChatData DeleteChatData { get; set; }
    }
}

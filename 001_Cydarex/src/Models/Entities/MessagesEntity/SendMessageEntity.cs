/*
 * Binds MessageData to the JSON key sendMessage2 for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SendMessageEntity
    {
        [JsonProperty("sendMessage2")]
        public MessageData MessageData { get; set; }
    }
}

/*
 * Binds MessageData to the JSON key setMessageStatus2 for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SetStatusMessageEntity
    {
        [JsonProperty("setMessageStatus2")]
        public MessageData MessageData { get; set; }
    }
}

/*
 * Binds a MessagesData page to the JSON key getLaterMessages for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class LaterMessagesEntity
    {
        [JsonProperty("getLaterMessages")]
        public MessagesData LaterMessagesData { get; set; }
    }
}

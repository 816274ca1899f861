/*
 * Binds a MessagesData page to the JSON key getEarlierMessages for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class EarlierMessagesEntity
    {
        [JsonProperty("getEarlierMessages")]
        public MessagesData EarlierMessagesData { get; set; }
    }
}

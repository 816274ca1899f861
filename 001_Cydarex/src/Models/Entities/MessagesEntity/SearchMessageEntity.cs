/*
 * Binds SearchMessageResultData, the hits and suggestions of a message search, to the JSON key
 * getMessageSearchResult.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SearchMessageEntity
    {
        [JsonProperty("getMessageSearchResult")]
        public SearchMessageResultData SearchMessageResultData { get; set; }
    }
}

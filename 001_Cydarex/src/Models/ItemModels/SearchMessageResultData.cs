/*
 * Pairs the search hits under Items with plain suggestion strings under Suggestions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
    public class SearchMessageResultData
    {
        [JsonProperty("Items")]
        public List<SearchMessageData> SearchMessageData { get; set; }

        [JsonProperty("Suggestions")]
        public List<string> SuggestionMessageData { get; set; }
    }
}

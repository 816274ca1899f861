/*
 * Binds FootfallSummaryData to the JSON key getFootfallSummary for Newtonsoft.Json.
 */
using Cydarex.Models.ItemModels;
using Newtonsoft.Json;

namespace Cydarex.Models.Entities
{
    public class FootfallSummaryEntity
    {
        [JsonProperty("getFootfallSummary")]
        public FootfallSummaryData FootfallSummaryData { get; set; }
    }
}

/*
 * One page of events under the JSON key items, with the nextToken string alongside.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels.EventsModel
{
    public class EventsData
    {
        [JsonProperty("nextToken")]
        public string NextToken { get; set; }
        
        [JsonProperty("items")]
        public List<EventData> Events { get; set; }
    }
}

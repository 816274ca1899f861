/*
 * Maps the JSON field "getMyThumbedEvents" onto an EventsData property during deserialization.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Models.Entities.EventsEntity
{
    public class GetThumbedEventsEntity
    {
        [JsonProperty("getMyThumbedEvents")]
        public EventsData EventsData { get; set; }
    }
}

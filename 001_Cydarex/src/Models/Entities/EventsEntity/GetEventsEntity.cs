/*
 * Binds EventsData to the JSON key getEvents for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Models.Entities.EventsEntity
{
    public class GetEventsEntity
    {
        [JsonProperty("getEvents")]
        public EventsData EventsData { get; set; }
    }
}

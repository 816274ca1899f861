/*
 * Binds EventResponseData to the JSON key eventAddStars for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Models.Entities.EventsEntity
{
    public class AddStarsEventEntity
    {
        [JsonProperty("eventAddStars")]
        public EventResponseData EventResponseData { get; set; }
    }
}

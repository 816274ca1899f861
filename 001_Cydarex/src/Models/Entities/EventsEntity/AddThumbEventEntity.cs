/*
 * Binds EventResponseData to the JSON key eventAddThumb for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Models.Entities.EventsEntity
{
    public class AddThumbEventEntity
    {
        [JsonProperty("eventAddThumb")]
        public EventResponseData EventResponseData { get; set; }
    }
}

/*
 * Binds EventResponseData to the JSON key eventAddComment when read or written by Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Models.Entities.EventsEntity
{
    public class AddCommentsEventEntity
    {
        [JsonProperty("eventAddComment")]
        public EventResponseData EventResponseData { get; set; }
    }
}

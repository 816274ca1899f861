/*
 * Binds a list of EventResponseData under the JSON key getMyResponses, held in an
 * ObservableCollection, which raises change notifications on adds and removes.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Models.Entities.EventsEntity
{
    public class GetEventResponsesEntity
    {
        [JsonProperty("getMyResponses")]
        public ObservableCollection<EventResponseData> EventResponseData { get; set; }
    }
}

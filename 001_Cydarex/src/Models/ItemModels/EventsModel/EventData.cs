/*
 * Describes one event, with each property bound to the JSON key of the same name; Newtonsoft.Json
 * parses the start and end into DateTime values.
 */
using System;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels.EventsModel
{
    public class EventData
    {
        [JsonProperty("CentreGuid")]
        public string CentreGuid { get; set; }

        [JsonProperty("EventId")]
        public string EventId { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        /// <summary>
        /// EventDataModel compares StartDate and EndDate down to the tick, so the time of day
        /// matters as well as the date.
        /// </summary>
        [JsonProperty("StartDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("EndDate")]
        public DateTime EndDate { get; set; }

        [JsonProperty("EventType")]
        public string EventType { get; set; }

        [JsonProperty("ImageS3Key")]
        public string ImageS3Key { get; set; }
    }
}

/*
 * Records one user's response to an event together with that user's contact details and retailer
 * name; every field is kept as a string.
 */
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels.EventsModel
{
    public class EventResponseData
    {
        [JsonProperty("EventId")]
        public string EventId { get; set; }

        [JsonProperty("UserId")]
        public string UserId { get; set; }

        [JsonProperty("EventType")]
        public string EventType { get; set; }
        
        [JsonProperty("Response")]
        public string Response { get; set; }

        /// <summary>
        /// Kept as text, so Newtonsoft.Json leaves it unparsed.
        /// </summary>
        [JsonProperty("Timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("RetailerName")]
        public string RetailerName { get; set; }
    }
}

/*
 * Wraps EmergencyAlertsData under the JSON key getEmergencyAlerts for Newtonsoft.Json binding.
 */
using Cydarex.Models.ItemModels;
using Newtonsoft.Json;

namespace Cydarex.Models.Entities
{
    public class EmergencyAlertsEntity
    {
        [JsonProperty("getEmergencyAlerts")]
        public EmergencyAlertsData EmergencyAlertsData { get; set; }
    }
}

/*
 * Wraps the JSON "items" array into a list of emergency alert entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
	public class EmergencyAlertsData
	{
		[JsonProperty("items")]
		public List<EmergencyAlertsItemModel> EmergencyAlertsItemModel { get; set; }
	}
}

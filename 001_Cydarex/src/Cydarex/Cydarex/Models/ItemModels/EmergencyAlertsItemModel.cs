/*
 * JSON shape of an emergency alert. Recipients and areas are single strings, custom areas are a
 * list of ints, and dynamicArn is a string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
	public class EmergencyAlertsItemModel
	{
		[JsonProperty("recipients")]
		public string Recipients { get; set; }

		[JsonProperty("areas")]
		public string Areas { get; set; }

		[JsonProperty("customAreas")]
		public List<int> CustomAreas { get; set; }

		[JsonProperty("dynamicArn")]
		public string DynamicArn { get; set; }
	}
}

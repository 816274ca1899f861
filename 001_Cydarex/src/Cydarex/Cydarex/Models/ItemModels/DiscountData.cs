/*
 * JSON shape of one discount: its id, category, details text, headline and store name, each mapped
 * to a key of the same name.
 */
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
	public class DiscountData
	{
		[JsonProperty("DiscountId")]
		public string DiscountId { get; set; }

		[JsonProperty("Category")]
		public string Category { get; set; }

		[JsonProperty("Details")]
		public string Details { get; set; }

		[JsonProperty("Headline")]
		public string Headline { get; set; }

		[JsonProperty("StoreName")]
		public string StoreName { get; set; }
	}
}

/*
 * One page of discounts from JSON: the items and a nextToken for requesting the next page.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
	public class DiscountsData
	{
		[JsonProperty("nextToken")]
		public string NextToken { get; set; }

		[JsonProperty("items")]
		public List<DiscountData> DiscountData { get; set; }
	}
}

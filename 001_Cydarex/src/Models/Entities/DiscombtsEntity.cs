/*
 * Wraps DiscountsData under the JSON key getDiscounts for Newtonsoft.Json binding.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities
{
    public class DiscountsEntity
    {
        [JsonProperty("getDiscounts")]
        public DiscountsData DiscountsData { get; set; }
    }
}

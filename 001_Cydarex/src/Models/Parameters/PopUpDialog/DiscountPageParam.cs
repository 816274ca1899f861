/*
 * Passes one discount item to the discount popup.
 */
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Parameters
{
	public class DiscountPageParam
	{
		public DiscountItemModel DiscountItemModel { get; set; }
	}
}

/*
 * Entry in a discount filter list: a title and whether it is selected. These are plain properties,
 * not change-notifying ones.
 */
namespace Cydarex.Models.ItemModels
{
	public class DiscountFilterItemModel
	{
		public string Title { get; set; }
		public bool IsSelected { get; set; }
	}
}

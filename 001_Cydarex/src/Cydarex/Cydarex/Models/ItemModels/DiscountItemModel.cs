/*
 * Extends DiscountData with display fields: the details to show, a shortened form, a read-more
 * flag and an IsEmpty marker.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Cydarex.Models.ItemModels
{
	public class DiscountItemModel : DiscountData
	{
		public string DisplayedDetails { get; set; }
		public string ShortDetails { get; set; }
		public bool ShowReadMore { get; set; }
		public bool IsEmpty { get; set; }
	}
}

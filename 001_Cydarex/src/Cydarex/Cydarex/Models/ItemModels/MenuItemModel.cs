/*
 * Places a menu entry by grid row and column, with a claim string and a visibility flag.
 */
namespace Cydarex.Models.ItemModels
{
	public class MenuItemModel
	{
		public int Row { get; set; }
		public int Column { get; set; }
		public string Claim { get; set; }
		public bool IsVisible { get; set; }
	}
}

/*
 * Pairs a name with a Xamarin.Forms ImageSource.
 */
using Xamarin.Forms;

namespace Cydarex.Models.ItemModels
{
	public class ImageData
	{
		public string Name { get; set; }
		public ImageSource Source {get;set;}
	}
}

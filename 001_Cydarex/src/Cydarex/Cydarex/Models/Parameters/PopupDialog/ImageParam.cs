/*
 * Carries one ImageSource to an image popup.
 */
using Xamarin.Forms;

namespace Cydarex.Models.Parameters
{
	public class ImageParam
	{
		public ImageSource ImageContent { get; set; }
	}
}

/*
 * Hands a SkiaSharp bitmap to the image rotation page.
 */
using SkiaSharp;
namespace Cydarex.Models.Parameters
{
	public class ImageRotationPageParam
	{
		public SKBitmap SKBitmap { get; set; }
	}
}

/*
 * Gives the cropping page a SkiaSharp bitmap and the file name for the cropped result.
 */
using SkiaSharp;
namespace Cydarex.Models.Parameters
{
	public class PhotoCroppingPageParam
	{
		public SKBitmap BitmapToCrop { get; set; }
		public string CroppedImageFilename { get; set; }
	}
}

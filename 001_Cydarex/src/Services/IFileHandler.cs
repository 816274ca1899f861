/*
 * Contract for local files: saving an SKBitmap with chosen format and quality, saving and reading
 * image bytes, optionally resized for upload, building an ImageSource, deleting, and getting file
 * names.
 */
using SkiaSharp;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Cydarex.Services
{
    public interface IFileHandler
    {
        Task SaveBitmap(SKBitmap bitmap, string filename, SKEncodedImageFormat format, int quality);

        void DeleteFile(string filename);

        ImageSource GetImageSourceFromFile(string filename);

        byte[] GetImageByteArrayFromFile(string filename, bool resizeForUpload = false);

        void SaveImage(byte[] imageArray, string filename);

        byte[] ReadAllBytes(string filePath);

        string GetFileName(string filePath);
    }
}

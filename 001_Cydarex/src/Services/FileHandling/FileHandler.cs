/*
 * Reads, writes and deletes local image files. It encodes SkiaSharp bitmaps to disk, turns stored
 * files into Xamarin.Forms image sources or byte arrays, and hands bytes to the upload image
 * processor when an upload copy is requested.
 */
using SkiaSharp;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Cydarex.Services
{
    public class FileHandler : IFileHandler
    {
        private readonly IUploadImageProcessor _uploadImageProcessor;

        public FileHandler(IUploadImageProcessor uploadImageProcessor)
        {
            _uploadImageProcessor = uploadImageProcessor;
        }
        /// <summary>
        /// The bitmap is encoded into a memory stream first, then written in one call that replaces
        /// any existing file. Quality is SkiaSharp's 0 to 100 encoder quality.
        /// </summary>
        public async Task SaveBitmap(SKBitmap bitmap, string filename, SKEncodedImageFormat format, int quality)
        {
            using (var memStream = new MemoryStream())
            {
                using (var wstream = new SKManagedWStream(memStream))
                {
                    bitmap.Encode(wstream, format, quality);

                    byte[] data = memStream.ToArray();
                    await System.IO.File.WriteAllBytesAsync(filename, data);
                }
            }
        }

        /// <summary>
        /// A missing file is ignored rather than raising an error.
        /// </summary>
        public void DeleteFile(string filename)
        {
            if(System.IO.File.Exists(filename))
            {
                System.IO.File.Delete(filename);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the file does not exist, so callers must check the
        /// result.
        /// </summary>
        public ImageSource GetImageSourceFromFile(string filename)
        {
            if(System.IO.File.Exists(filename))
            {
                return ImageSource.FromFile(filename);
            }
            return null;
        }

        /// <summary>
        /// Reads the whole file. With resizeForUpload set, the original bytes go to the upload
        /// image processor and its output is returned instead.
        /// </summary>
        public byte[] GetImageByteArrayFromFile(string filename, bool resizeForUpload = false)
        {
            var originalImageByteArray = System.IO.File.ReadAllBytes(filename);

            if(!resizeForUpload)
            {
                return originalImageByteArray;
            }

            return _uploadImageProcessor.GetImageByteArrayForUpload(originalImageByteArray);
        }
        
        public void SaveImage(byte[] imageArray, string filename)
        {
            System.IO.File.WriteAllBytes(filename, imageArray);
        }

        public byte[] ReadAllBytes(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        public string GetFileName(string filePath)
        {
            return Path.GetFileName(filePath);
        }
    }
}

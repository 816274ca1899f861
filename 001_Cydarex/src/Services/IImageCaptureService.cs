/*
 * Takes a photo and returns its data as a stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public interface IImageCaptureService
    {
        Task<Stream> TakePhoto();
    }
}

// Stand-in for Xam.Plugin.Media (Plugin.Media, Plugin.Media.Abstractions): the camera is the file chooser of
// the Xamarin.Essentials MediaPicker stand-in. TakePhotoAsync returns the next file queued with
// MediaPicker.QueueFile, or asks the person for a path; null when cancelled. The photo is handed on as it
// is (no resizing or recompression).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small = 0,
        Full = 3,
        Custom = 4,
        MaxWidthHeight = 5
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public int CustomPhotoSize { get; set; } = 100;

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int? MaxWidthHeight { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        bool disposed;

        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return File.OpenRead(Path);
        }

        public void Dispose() => disposed = true;
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new FileCamera();

        sealed class FileCamera : IMedia
        {
            public bool IsCameraAvailable => true;

            public bool IsTakePhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var path = await Xamarin.Essentials.MediaPicker.NextFileAsync("Camera", "Take a photo");
                return path == null ? null : new MediaFile(path);
            }
        }
    }
}

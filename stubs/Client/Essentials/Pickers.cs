// Stand-in for Xamarin.Essentials MediaPicker and FilePicker (and FileResult): the camera and the gallery
// are files on this machine. The host or a test queues the next file with MediaPicker.QueueFile(path)
// (null: the person cancels); with nothing queued the person is asked for a path through the host's
// console (a dialog with an input and "Pick"/"Cancel"). The Plugin.Media camera stand-in shares the queue.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cydarex.Stubs;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath) : this(fullPath, null)
        {
        }

        public FileResult(string fullPath, string contentType)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = contentType ?? ContentTypeOf(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; set; }

        public string ContentType { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));

        static string ContentTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".pdf": return "application/pdf";
                case ".mp4": return "video/mp4";
                default: return "application/octet-stream";
            }
        }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public static class MediaPicker
    {
        static readonly ConcurrentQueue<string> queued = new ConcurrentQueue<string>();

        /// <summary>Host/tests: the file the next camera shot or pick returns; null = the person cancels.</summary>
        public static void QueueFile(string path) => queued.Enqueue(path);

        public static async Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            var path = await NextFileAsync("MediaPicker", options?.Title ?? "Pick a photo");
            return path == null ? null : new FileResult(path);
        }

        public static async Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            var path = await NextFileAsync("Camera", options?.Title ?? "Take a photo");
            return path == null ? null : new FileResult(path);
        }

        /// <summary>The next queued file, or the one the person names; null when cancelled.</summary>
        internal static async Task<string> NextFileAsync(string source, string title)
        {
            if (!queued.TryDequeue(out var path))
            {
                var dialog = await StandInConsole.Ask(new PendingDialog(source + ": " + title,
                    "Type the path of a file on this machine, then Pick.", "Pick", "Cancel") { InputPlaceholder = "file path" });
                path = dialog.Choice == "Pick" ? dialog.Text : null;
            }
            if (string.IsNullOrWhiteSpace(path))
            {
                StandInConsole.Print(source + ": cancelled");
                return null;
            }
            path = Path.GetFullPath(path.Trim());
            if (!File.Exists(path))
                throw new FileNotFoundException("No such file: " + path, path);
            StandInConsole.Print(source + ": " + path);
            return path;
        }
    }

    public class FilePickerFileType
    {
        FilePickerFileType(params string[] mimeTypes) => Value = mimeTypes;

        /// <summary>The MIME types the picker offers (as on Android).</summary>
        public IEnumerable<string> Value { get; }

        public static FilePickerFileType Videos { get; } = new FilePickerFileType("video/*");

        public static FilePickerFileType Pdf { get; } = new FilePickerFileType("application/pdf");
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public static class FilePicker
    {
        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = await MediaPicker.NextFileAsync("FilePicker", options?.PickerTitle ?? "Pick a file");
            return path == null ? null : new FileResult(path);
        }
    }
}

// Stand-in for Stormlion.ImageCropper: Show(page) asks the person for the photo's source (an action sheet on the host's
// console: TakePhotoTitle / PhotoLibraryTitle / CancelButtonTitle), gets the file through the Xamarin.Essentials
// MediaPicker stand-in (its queue, else the person names a file), asks to confirm the crop (PageTitle, CropButtonTitle /
// CancelButtonTitle), crops the picture for real with SkiaSharp — the largest centred area of AspectRatioX:AspectRatioY —
// writes it as a JPEG under FileSystem.CacheDirectory and calls Success(path) on the UI thread. Cancelling any step calls
// Faiure(UserCancelled); a file that cannot be read or decoded LoadFailed, a failed capture CaptureFailed, a failed
// crop CropFailed. With imageFile given, the picture is that file and the source question is skipped.
using System;
using System.IO;
using System.Threading.Tasks;
using Cydarex.Stubs;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Stormlion.ImageCropper
{
    public class ImageCropper
    {
        public enum CropShapeType
        {
            Rectangle
        }

        public enum ResultErrorType
        {
            CaptureFailed,
            CropFailed,
            LoadFailed,
            NotSupported,
            UserCancelled
        }

        public string PageTitle { get; set; }

        public int AspectRatioX { get; set; }

        public int AspectRatioY { get; set; }

        public CropShapeType CropShape { get; set; } = CropShapeType.Rectangle;

        public string CropButtonTitle { get; set; } = "Done";

        public string CancelButtonTitle { get; set; } = "Cancel";

        public string SelectSourceTitle { get; set; } = "Select source";

        public string TakePhotoTitle { get; set; } = "Take Photo";

        public string PhotoLibraryTitle { get; set; } = "Photo Library";

        public Action<string> Success { get; set; }

        public Action<ResultErrorType> Faiure { get; set; }

        public void Show(Page page, string imageFile = null) => _ = RunAsync(imageFile);

        async Task RunAsync(string imageFile)
        {
            string path = imageFile;
            if (path == null)
            {
                var source = await StandInConsole.Ask(new PendingDialog(SelectSourceTitle, null, TakePhotoTitle, PhotoLibraryTitle, CancelButtonTitle));
                bool camera = source.Choice == TakePhotoTitle;
                if (!camera && source.Choice != PhotoLibraryTitle)
                {
                    Fail(ResultErrorType.UserCancelled);
                    return;
                }
                try
                {
                    var picked = camera ? await MediaPicker.CapturePhotoAsync() : await MediaPicker.PickPhotoAsync();
                    path = picked?.FullPath;
                }
                catch (Exception ex)
                {
                    StandInConsole.Print("ImageCropper: " + ex.Message);
                    Fail(camera ? ResultErrorType.CaptureFailed : ResultErrorType.LoadFailed);
                    return;
                }
                if (path == null)
                {
                    Fail(ResultErrorType.UserCancelled);
                    return;
                }
            }

            SKBitmap picture;
            try
            {
                picture = SKBitmap.Decode(path) ?? throw new InvalidDataException("Not an image: " + path);
            }
            catch (Exception ex)
            {
                StandInConsole.Print("ImageCropper: " + ex.Message);
                Fail(ResultErrorType.LoadFailed);
                return;
            }

            using (picture)
            {
                var area = CropArea(picture.Width, picture.Height);
                var confirm = await StandInConsole.Ask(new PendingDialog(PageTitle,
                    $"Crop {Path.GetFileName(path)} ({picture.Width} x {picture.Height}) to its centre {area.Width} x {area.Height}.",
                    CropButtonTitle, CancelButtonTitle));
                if (confirm.Choice != CropButtonTitle)
                {
                    Fail(ResultErrorType.UserCancelled);
                    return;
                }
                string result;
                try
                {
                    result = Crop(picture, area);
                }
                catch (Exception ex)
                {
                    StandInConsole.Print("ImageCropper: " + ex.Message);
                    Fail(ResultErrorType.CropFailed);
                    return;
                }
                StandInConsole.Print("ImageCropper: cropped to " + result);
                UiThread.Post(() => Success?.Invoke(result));
            }
        }

        /// <summary>The largest centred rectangle with the aspect ratio (the whole picture without one).</summary>
        SKRectI CropArea(int width, int height)
        {
            if (AspectRatioX <= 0 || AspectRatioY <= 0)
                return new SKRectI(0, 0, width, height);
            int w = width, h = (int)((long)width * AspectRatioY / AspectRatioX);
            if (h > height)
            {
                h = height;
                w = (int)((long)height * AspectRatioX / AspectRatioY);
            }
            w = Math.Max(1, w);
            h = Math.Max(1, h);
            int left = (width - w) / 2, top = (height - h) / 2;
            return new SKRectI(left, top, left + w, top + h);
        }

        static string Crop(SKBitmap picture, SKRectI area)
        {
            using var cropped = new SKBitmap();
            if (!picture.ExtractSubset(cropped, area))
                throw new InvalidOperationException("Cannot crop " + area);
            using var image = SKImage.FromBitmap(cropped);
            using var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, 90) ?? throw new InvalidOperationException("Cannot encode the cropped picture");
            var path = Path.Combine(FileSystem.CacheDirectory, "cropped_" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var file = File.Create(path))
                jpeg.SaveTo(file);
            return path;
        }

        void Fail(ResultErrorType error) => UiThread.Post(() => Faiure?.Invoke(error));
    }
}

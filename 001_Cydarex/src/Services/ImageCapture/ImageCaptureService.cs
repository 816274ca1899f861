/*
 * Opens the device camera and returns the photo as a readable stream, or null when no photo comes
 * back. iOS uses the Xamarin.Essentials MediaPicker; other platforms use the Media plugin with
 * size and compression limits. Both helpers turn failures into a plain Exception carrying a
 * user-facing message, so callers can catch Exception and show its Message.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cydarex.Services
{
    public class ImageCaptureService : IImageCaptureService
    {
        public async Task<Stream> TakePhoto()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                try
                {
                    var result = await CapturePhoto();
                    if (result != null)
                    {
                        var imageStream = await result.OpenReadAsync();
                        return imageStream;
                    }
                }
                catch (Exception e)
                {
                    // Only the message is carried into the new exception.
                    throw new Exception(e.Message);
                }
            }
            else
            {
                var result = await CrossMediaCapturePhoto();
                if (result != null)
                {
                    return result.GetStream();
                }
            }

            return null;
        }

        private async Task<MediaFile> CrossMediaCapturePhoto()
        {
            string error = string.Empty;

            try
            {
                // Checked before Initialize, so a device without a usable camera fails with a
                // clear message.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    throw new Exception("No camera available.");
                }

                await CrossMedia.Current.Initialize();

                // The photo is scaled so its longer side is at most 2000 pixels and saved at
                // compression quality 70, without being added to the album.
                var result = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = false,
                    CompressionQuality = 70,
                    CustomPhotoSize = 90,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000
                });
                return result;
            }
            catch (PermissionException pEx)
            {
                error = pEx.Message;
            }
            catch (Exception ex)
            {
                // A plain exception with exactly this message is passed on unchanged, matching the
                // text CapturePhoto uses. Other messages get the generic prefix.
                if (ex.Message.ToString().Equals("Camera permission(s) are required."))
                {
                    error = ex.Message;
                }
                else
                {
                    error = "Something went wrong processing.  \n Error: " + ex.Message;
                }
            }

            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }

            return null;
        }

        /// <summary>
        /// Maps failures to fixed messages: unsupported feature, missing camera permission, or any
        /// other error with its own message appended.
        /// </summary>
        private async Task<FileResult> CapturePhoto()
        {
            string error = string.Empty;

            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                return photo;
            }
            catch (FeatureNotSupportedException)
            {
                error = "Feature is not supported.";
            }
            catch (PermissionException)
            {
                error = "Camera permission(s) are required.";
            }
            catch (Exception ex)
            {
                error = "Something went wrong processing.  \n Error: " + ex.Message;
            }

            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }

            return null;
        }
    }
}

/*
 * The two ways to change a photo: gallery or camera.
 */
namespace Cydarex.Enums
{
    public enum ChangePhotoOptions
    {
        OpenGallery,
        TakePhoto
    }
}

namespace Cydarex.Services
{
    /// <summary>
    /// End to end process:
    /// 1. Choose staff card photo from media manager - This will be performed on staff card edit page
    /// 2. Processes image from media manager
    ///     2.0 Calls UploadImageProcessor/UploadImage method. Data passed is file path & retailerguid
    ///     2.1 Calls Media service to upload photo (POST)
    ///     2.2 Upload image
    ///           - Gets the data from the file path and use this to post to S3.
    ///           - For this an upload URL must be available and for that we make an API call to MEDIA project to POST the mediaguid in question
    /// </summary>
    public interface IUploadImageProcessor
    {
        /// <summary>
        /// Both input and output are byte arrays, so the caller must upload the returned array, not
        /// the original data.
        /// </summary>
        byte[] GetImageByteArrayForUpload(byte[] imageData);
    }
}

using System.Threading.Tasks;
using Cydarex.Models.Entities;

namespace Cydarex.Managers
{
    /// <summary>
    /// Media manager to process images and image uploads
    /// </summary>
    public interface IStaffCardMediaManager
    {
        /// <summary>
        /// Gets media key and process id
        /// </summary>
        Task<StaffCardDataEntity> GetMediaData();

        /// <summary>
        /// Gets response status from upload media
        /// </summary>
        Task<ResponseStatusEntity> UploadPhoto(string filename);

        /// <summary>
        /// Get image for approval from designated user
        /// </summary>
        Task<byte[]> GetImageForApproval(string userGuidRequestingApproval, string imageGuid);
    }
}

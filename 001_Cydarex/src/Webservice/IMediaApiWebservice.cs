/*
 * Declares the media API calls the app awaits: photo upload and download for messaging, events and
 * staff cards, and page-visit tracking. The staff-card calls take an id token and return the raw
 * HttpResponseMessage.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Cydarex.Webservice
{
    public interface IMediaApiWebservice
    {
        Task<string> UploadMessagingPhotoToServer(string id, string filePath);

        Task<byte[]> GetMessagingPhotoFromServer(string id, string filePath);

        Task<byte[]> GetEventPhotoFromServer(string filePath);

        Task<HttpResponseMessage> UploadStaffCardPhoto(string idToken, HttpContent content);

        Task<HttpResponseMessage> GetStaffCardPhotoFromServer(string idToken);

        Task<HttpResponseMessage> GetStaffCardPhotoForApprovalFromServer(string idToken, string userGuidRequestingApproval, string imageGuid);

        Task TrackPageVisitEvent(string pageName, string idToken);
    }
}

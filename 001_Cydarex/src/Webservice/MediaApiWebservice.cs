/*
 * Calls the media API for secure-message photos, event photos, staff-card photos and page-visit
 * tracking. The three message and event photo methods share one pattern. Each calls SetAccessToken
 * and throws UnAuthorizedException when it returns empty, then fetches the id token into _token.
 * That token goes, with no prefix, into the Authorization header of a new HttpClient, and any
 * later failure is wrapped in ApiClientException. The staff-card and tracking methods instead pass
 * a caller-supplied id token to WebserviceBase's GetRequest and PostRequest, with
 * GetBaseAddressUrl returning MediaApiBaseUrl.
 */
using Cydarex.Exceptions;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Managers;
using Cydarex.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cydarex.Webservice
{
    public class MediaApiWebservice : WebserviceBase, IMediaApiWebservice
    {
        private readonly IFileHandler _fileHandler;
        private readonly IEnvironmentConfiguration _config;
        private readonly IPollyService _pollyService;
        private readonly ITokenStorageService _tokenStorageService;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly IUploadImageProcessor _imageResizerService;
        /// <summary>
        /// Overwritten by each photo method before use; it holds the id token, not the access
        /// token.
        /// </summary>
        private string _token;
        /// <summary>
        /// Ends with a slash so the approval URI can append the user and image segments directly.
        /// </summary>
        private static string STAFFCARD_MEDIA_URI = "/api/staffcard/app-user/";
        private static string PAGE_VISIT_EVENT_TRACKING_URI_FORMAT = "/api/eventsmedia/track/{0}";

        public MediaApiWebservice(IFileHandler fileHandler, IHttpClientFactory httpClientFactory,
            IEnvironmentConfiguration config,
            IPollyService pollyService,
            ITokenStorageService tokenStorageService,
            IAuthenticationManager authenticationManager,
            IUploadImageProcessor imageResizerService) : base(httpClientFactory)
        {
            _fileHandler = fileHandler;
            _config = config;
            _pollyService = pollyService;
            _tokenStorageService = tokenStorageService;
            _authenticationManager = authenticationManager;
            _imageResizerService = imageResizerService;
        }

        public async Task<string> UploadMessagingPhotoToServer(string id, string filePath)
        {
            // Example: id 42 gives MediaApiBaseUrl + /api/securemessagemedia/app-user/upload/42.
            string mediaApiUrl = _config.MediaApiBaseUrl + "/api/securemessagemedia/app-user/upload/" + id;
            string imagePath = string.Empty;
            var accessToken = await _authenticationManager.SetAccessToken();

            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                // Thrown before the try block, so it reaches the caller unwrapped.
                throw new UnAuthorizedException();
            }

            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", _token);
                    var photoStream = _fileHandler.ReadAllBytes(filePath);
                    // The file's bytes pass through the upload image processor, and only its
                    // output is posted, under the file's own name.
                    var outputStream = _imageResizerService.GetImageByteArrayForUpload(photoStream);

                    var content = new MultipartFormDataContent
                    {
                        { new ByteArrayContent(outputStream), "\"MessageMediaFile\"", _fileHandler.GetFileName(filePath) }
                    };

                    var response = await client.PostAsync(mediaApiUrl, content);

                    if (response.IsSuccessStatusCode)
                    {
                        // The success body is returned as the image path string.
                        imagePath = await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        // Only 413 and 401 raise an exception; any other failure status leaves
                        // imagePath empty and returns it.
                        if (response.StatusCode == System.Net.HttpStatusCode.RequestEntityTooLarge)
                        {
                            throw new ApiClientException("Request cannot be processed. Media size is too large(10MB Maximum).");
                        }
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            throw new ApiClientException("Unauthorized request cannot be processed.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches the ApiClientExceptions thrown above and rewraps them with the same
                // message, so callers see one exception type for every failure after the token
                // check.
                throw new ApiClientException(ex.Message);
            }

            return imagePath;
        }

        public async Task<byte[]> GetMessagingPhotoFromServer(string id, string filePath)
        {
            // Example: id 42 and filePath a.jpg give MediaApiBaseUrl +
            // /api/securemessagemedia/app-user/42/a.jpg; filePath is not URL-encoded.
            string mediaApiUrl = _config.MediaApiBaseUrl + "/api/securemessagemedia/app-user/" + id + "/" + filePath;
            byte[] image = null;
            var accessToken = await _authenticationManager.SetAccessToken();

            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            try
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", _token);
                // The GET runs inside the Polly service's WaitAndRetry, so the response checked
                // below is whatever that wrapper finally returns.
                var response = await _pollyService.WaitAndRetry<HttpResponseMessage>(
                    async () => await client.GetAsync(mediaApiUrl)).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    image = response.Content.ReadAsByteArrayAsync().Result;
                }
                else
                {
                    // Non-success statuses other than 401 return null instead of throwing.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        throw new ApiClientException("Unauthorized request cannot be processed.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApiClientException(ex.Message);
            }

            return image;
        }

        public async Task<byte[]> GetEventPhotoFromServer(string filePath)
        {
            // Same flow as GetMessagingPhotoFromServer; only the URI differs, being
            // MediaApiBaseUrl + /api/eventsmedia/ + filePath.
            string mediaApiUrl = _config.MediaApiBaseUrl + "/api/eventsmedia/" + filePath;
            byte[] image = null;
            var accessToken = await _authenticationManager.SetAccessToken();

            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            try
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", _token);
                var response = await _pollyService.WaitAndRetry<HttpResponseMessage>(
                    async () => await client.GetAsync(mediaApiUrl)).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    image = response.Content.ReadAsByteArrayAsync().Result;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        throw new ApiClientException("Unauthorized request cannot be processed.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApiClientException(ex.Message);
            }

            return image;
        }

        /// <summary>
        /// Unlike the photo methods above, this takes the id token from the caller and makes no
        /// SetAccessToken check. The response is returned as is for the caller to inspect.
        /// </summary>
        public async Task<HttpResponseMessage> UploadStaffCardPhoto(string idToken, HttpContent content)
        {
            var response = await PostRequest(STAFFCARD_MEDIA_URI, idToken, content);
            return response;
            
        }

        public async Task<HttpResponseMessage> GetStaffCardPhotoFromServer(string idToken)
        {
            var response = await GetRequest(STAFFCARD_MEDIA_URI, idToken);

            return response;
        }

        public async Task<HttpResponseMessage> GetStaffCardPhotoForApprovalFromServer(string idToken, string userGuidRequestingApproval, string imageGuid)
        {
            // Example: user u1 and image i1 give /api/staffcard/app-user/u1/i1.
            var uri = $"{STAFFCARD_MEDIA_URI}{userGuidRequestingApproval}/{imageGuid}";
            var response = await GetRequest(uri, idToken);

            return response;
        }

        public async Task TrackPageVisitEvent(string pageName, string idToken)
        {
            // Example: page Home gives /api/eventsmedia/track/Home; pageName is not escaped and
            // the response is discarded.
            var uri = string.Format(PAGE_VISIT_EVENT_TRACKING_URI_FORMAT, pageName);
            await GetRequest(uri, idToken);
        }

        protected override string GetBaseAddressUrl()
        {
            return _config.MediaApiBaseUrl;
        }
    }
}

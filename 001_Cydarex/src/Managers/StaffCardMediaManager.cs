/*
 * Talks to the media API for staff card photos: it uploads a photo read from a file, downloads an
 * image another user submitted for approval, and fetches the current user's own photo with its
 * verification state. Each call first gets an ID token from the authentication manager. It then
 * sends the request through the Polly service's wait-and-retry wrapper and reads the final
 * response's status code. A fetched non-empty photo is also written to a fixed local file, so the
 * device keeps a copy of the latest photo.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Cydarex.Services;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Models.Entities;
using Cydarex.Utitlities;
using Cydarex.Webservice;

namespace Cydarex.Managers
{
  public class StaffCardMediaManager : IStaffCardMediaManager
  {
    readonly IPollyService _pollyService;
    readonly IFileHandler _fileHandler;   
    readonly IAuthenticationManager _authenticationManager;
    readonly ITokenStorageService _tokenStorageService;
    readonly IMediaApiWebservice _mediaApiWebservice;

    public StaffCardMediaManager(IPollyService pollyService, IFileHandler fileHandler, IAuthenticationManager authenticationManager, ITokenStorageService tokenStorageService,IMediaApiWebservice mediaApiWebservice)
    {
      _pollyService = pollyService;
      _fileHandler = fileHandler;
      _authenticationManager = authenticationManager;
      _tokenStorageService = tokenStorageService;
      _mediaApiWebservice = mediaApiWebservice;
    }

    /// <inheritdoc />
    public async Task<ResponseStatusEntity> UploadPhoto(string filename)
    {
      var imageArray = _fileHandler.GetImageByteArrayFromFile(filename, true);

      // The form part name is written with literal double quotes, so the field name goes out
      // quoted. The upload filename is the file's name without its directory.
      var content = new MultipartFormDataContent
                        {
                          {new ByteArrayContent(imageArray), "\"MessageMediaFile\"", Path.GetFileName(filename)},
                        };

      // The token is fetched once, outside the retry wrapper, so every retry attempt reuses the
      // same token and the same content instance.
      var idtoken = await _authenticationManager.GetValidIdToken();

      var response = await _pollyService.WaitAndRetry(async () =>  await _mediaApiWebservice.UploadStaffCardPhoto(idtoken, content));

      // Only 200 counts as success. 208 (AlreadyReported) is a failure that carries the
      // already-submitted message. Any other status gives IsSuccess false with no message.
      var result = new ResponseStatusEntity
                     {
                       IsSuccess = response.StatusCode == HttpStatusCode.OK
                     };

      if (response.StatusCode == HttpStatusCode.AlreadyReported)
      {
           result.ErrorMessage = ErrorMessageConstants.MessagePhotoAlreadySubmitted;
      }

      return result;
    }
    
    /// <inheritdoc />
    public async Task<byte[]> GetImageForApproval(string userGuidRequestingApproval, string imageGuid)
    {
      var idtoken = await _authenticationManager.GetValidIdToken();

      // The response status is not checked here, so the body bytes are returned whatever code the
      // server sent.
      var response = await _pollyService.WaitAndRetry(async () => await _mediaApiWebservice.GetStaffCardPhotoForApprovalFromServer(idtoken, userGuidRequestingApproval, imageGuid));
      
      var image = await response.Content?.ReadAsByteArrayAsync();

      return image;
    }
    
    /// <inheritdoc />
    public async Task<StaffCardDataEntity> GetMediaData()
    {
      string idtoken = await _authenticationManager.GetValidIdToken();
      var data = new StaffCardDataEntity();

      HttpResponseMessage response = await _pollyService.WaitAndRetry(async () => await _mediaApiWebservice.GetStaffCardPhotoFromServer(idtoken));
      
      // Maps the status to a verification state: 200 gives Verified, 201 or 206 gives Pending, and
      // anything else, such as 404, gives NotVerified.
      data.VerificationStatus = response.StatusCode switch
                                  {
                                    HttpStatusCode.OK => ProfileVerificationStatus.Verified,
                                    HttpStatusCode.Created => ProfileVerificationStatus.Pending,
                                    HttpStatusCode.PartialContent => ProfileVerificationStatus.Pending,
                                    _ => ProfileVerificationStatus.NotVerified
                                  };

      var image = await response.Content?.ReadAsByteArrayAsync();
      // PhotoBytes and the cached file change only for a non-empty body. Otherwise PhotoBytes
      // keeps its default and the earlier cached image stays.
      if (image != null && image.Length != 0)
      {
        data.PhotoBytes = image;
        UpdateCachedVerifiedStaffcardImage(image);
      }

      return data;
    }

    void UpdateCachedVerifiedStaffcardImage(byte[] imageArray)
    {
      // The filename is fixed, so each save overwrites the previously cached image.
      string filepath = HelperMethodsUtil.GetFilenameWithPath("sb360_profile_photo_verified.jpg");
      _fileHandler.SaveImage(imageArray, filepath);
    }
  }
}

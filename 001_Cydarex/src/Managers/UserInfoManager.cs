/*
 * Keeps the signed-in user's info in a static field that every UserInfoManager instance shares.
 * The field is filled from one of two identity service lookups and can be cleared on demand. Both
 * fetch paths set the access token first and call the identity service with it. They throw when
 * the result lacks a retailer GUID and otherwise convert the response to a UserEntity. UserInfo is
 * null until a Set call completes and again after ClearUserInfo.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Extensions;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Utitlities;
using Cydarex.Webservice;

namespace Cydarex.Managers
{
  public class UserInfoManager : IUserInfoManager
  {
    readonly IIdentityService _identityService;
    readonly IAuthenticationManager _authenticationManager;
    /// <summary>
    /// Static, so a Set or Clear on any instance is seen by all of them, and the last writer wins.
    /// </summary>
    static UserEntity _userInfo;

    public UserInfoManager(IIdentityService identityService, IAuthenticationManager authenticationManager)
    {
      _identityService = identityService;
      _authenticationManager = authenticationManager;
    }

    /// <inheritdoc />
    public UserEntity UserInfo => _userInfo;
    
    /// <inheritdoc />
    public async Task SetUserInfo()
    {
       // The field is assigned only after the fetch succeeds. If the fetch throws, the previous
       // user info stays in place.
       _userInfo = await FetchUserInfo();
    }
    
    /// <inheritdoc />
    public async Task SetCognitoUserInfo()
    {
       _userInfo = await FetchCognitoUserInfo();
    }
    
    /// <inheritdoc />
    public void ClearUserInfo()
    {
      _userInfo = null;
    }

    /// <summary>
    /// get current user info from service
    /// </summary>
    async Task<UserEntity> FetchUserInfo()
    {
      string accessToken =  await _authenticationManager.SetAccessToken();

      var result = await _identityService.GetUserInfo(accessToken);

      // A null, empty or whitespace retailer GUID is rejected before any entity is built.
      if (string.IsNullOrWhiteSpace(result.RetailerGuid))
      {
        //message entry not in the db
        throw new Exception(ErrorMessageConstants.MessageUserHaveNoRetailerGuid);
      }
      var userInfo = result.ToEntity();

      return userInfo;
    }

    async Task<UserEntity> FetchCognitoUserInfo()
    {
      string accessToken =  await _authenticationManager.SetAccessToken();

      // Uses the Cognito lookup, with the same token and retailer GUID rules as FetchUserInfo.
      var result = await _identityService.GetCognitoUserInfo(accessToken);

      if (string.IsNullOrWhiteSpace(result.RetailerGuid))
      {
        //message entry not in the db
        throw new Exception(ErrorMessageConstants.MessageUserHaveNoRetailerGuid);
      }
      var userInfo = result.ToEntity();

      return userInfo;
    }
  }
}

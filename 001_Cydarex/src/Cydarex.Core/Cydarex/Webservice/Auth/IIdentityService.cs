/*
 * Contract for identity provider sign-in: building auth and logout URLs, authenticating at an auth
 * URL, exchanging an authorization code or refresh token for a JSON web token, fetching user info,
 * and revoking tokens.
 */
using System.Threading.Tasks;
using Cydarex.Webservice.Contracts;

namespace Cydarex.Webservice
{
    public interface IIdentityService
    {
        Task<string> Authenticate(string authUrl);

        string CreateAuthUrl();
        string CreateLogoutUrl();

        Task<JsonWebTokenContract> RequestJsonWebTokenForAuthorization(string authCode);
        Task<JsonWebTokenContract> RequestJsonWebTokenForRefreshToken(string refreshToken);
        Task RevokeTokens(string refreshToken, string appClientId);
        Task<UserInfoContract> GetUserInfo(string accessToken);
        Task<UserInfoContract> GetCognitoUserInfo(string accessToken);
    }
}

/*
 * Holds the identity region, the redirect URI scheme, and relative OAuth2 user-info and token
 * endpoint paths.
 */
namespace Cydarex.Constants
{
    public static class IdentityConstants
    {
        public const string Region = "eu-west-1";
        public const string RedirectUrl = "ssrapp://";
        public const string UserInfoEndpoint = "oauth2/userInfo";
        public const string TokenEndpoint = "oauth2/token";
    }
}

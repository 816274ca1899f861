/*
 * Keeps the id, access and refresh tokens in the injected cache wrapper under fixed string keys.
 * The access token is handed out only while its JWT payload reports that it has not expired.
 * Saving writes all three tokens and reads them back to confirm, and removal clears them together.
 * Every method completes synchronously even where it is declared async.
 */
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Cydarex.Extensions;
using Cydarex.Webservice.Contracts;

namespace Cydarex.Services
{
    public class TokenStorageService : ITokenStorageService
    {
        private readonly ISecuredCache _securedCache;
        private readonly IMonkeyCacheWrapper _monkeyCacheWrapper;

        public TokenStorageService(ISecuredCache securedCache, IMonkeyCacheWrapper monkeyCacheWrapper)
        {
            _monkeyCacheWrapper = monkeyCacheWrapper;
            _securedCache = securedCache;
        }

        public async Task<string> GetCachedRefreshToken()
        {
            await Task.CompletedTask;

            return _monkeyCacheWrapper.GetFromCache<string>("refresh_token");
        }

        /// <summary>
        /// Checks presence only, not expiry. Any exception while reading the cache is reported as
        /// having no token.
        /// </summary>
        public async Task<bool> HasCachedToken()
        {
            try
            {
                await Task.CompletedTask;

                var token = _monkeyCacheWrapper.GetFromCache<string>("access_token");

                return token != null;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public async Task<string> GetIdToken()
        {
            var token = _monkeyCacheWrapper.GetFromCache<string>("id_token");

            return token;
        }

        /// <summary>
        /// Returns an empty string, never null, when the token is missing or expired, so callers
        /// should test for empty.
        /// </summary>
        public async Task<string> GetValidAccessToken()
        {
            var token = _monkeyCacheWrapper.GetFromCache<string>("access_token");
            if (!IsValidAccessToken(token))
            {
                return string.Empty;
            }

            return token;
        }

        public void RemoveCachedTokens()
        {
            _monkeyCacheWrapper.RemoveFromCache(new[] { "id_token", "access_token", "refresh_token" });
        }

        /// <summary>
        /// Success means each read-back value equals its input by string equality. A mismatch in
        /// any one of the three tokens makes the whole save report false.
        /// </summary>
        public async Task<bool> TrySaveTokens(string idToken, string accessToken, string refreshToken)
        {
            await Task.CompletedTask;
            _monkeyCacheWrapper.SaveToCache(idToken, "id_token");
            _monkeyCacheWrapper.SaveToCache(accessToken, "access_token");
            _monkeyCacheWrapper.SaveToCache(refreshToken, "refresh_token");

            string cachedAccessToken = _monkeyCacheWrapper.GetFromCache<string>("access_token");
            string cachedIdToken = _monkeyCacheWrapper.GetFromCache<string>("id_token");
            string cachedRefreshToken = _monkeyCacheWrapper.GetFromCache<string>("refresh_token");

            bool successfullySavedTokens = cachedIdToken == idToken && cachedAccessToken == accessToken && cachedRefreshToken == refreshToken;

            return successfullySavedTokens;
        }

        private bool IsValidAccessToken(string accessToken)
        {
            int secondsInAdvanceToTreatTokenAsExpired = 10; //this allows the token to be refreshed ahead of actual expiry

            if (string.IsNullOrWhiteSpace(accessToken))
                return false;

            // A JWT has the form header.payload.signature, so index 1 is the payload. It is
            // base64url-decoded to JSON and then mapped onto the contract that carries the expiry
            // check.
            var accessParts = accessToken.Split(".");
            var payload = accessParts[1];

            var encodedPayload = Base64UrlEncoder.Decode(payload);
            var accessTokenDeserialized = encodedPayload.ToDeserializedObject<AccessTokenPayloadContract>();

            var isExpired = accessTokenDeserialized.IsExpired(secondsInAdvanceToTreatTokenAsExpired);

            return !isExpired;
        }
    }
}

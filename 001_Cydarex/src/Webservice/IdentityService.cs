/*
 * Runs the app's OAuth sign-in against CognitoAuthUrl using PKCE. CreateAuthUrl makes a fresh
 * state and code verifier and builds the authorize URL. Authenticate opens that URL through the
 * web authenticator and returns the code only if the returned state matches.
 * RequestJsonWebTokenForAuthorization then exchanges that code, plus the stored verifier, for
 * tokens. _state and _codeVerifier are the shared state, so CreateAuthUrl must run first on the
 * same instance, and a CreateLogoutUrl call in between replaces _state. Token and user-info calls
 * go through GetHttpClient, PostRequest or GetRequest, and HandleError turns any non-success reply
 * into an exception.
 */
using Amazon;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;
using IdentityModel;
using Newtonsoft.Json;
using Cydarex.Exceptions;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Webservice.Contracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using GrantTypeContent = Cydarex.Webservice.GrantTypeContent;

namespace Cydarex.Webservice
{
    public class IdentityService : IIdentityService
    {
        private readonly IEnvironmentConfiguration _config;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IWebAuthenticator _webAuthenticator;
        /// <summary>
        /// Set by CreateAuthUrl and read later by RequestJsonWebTokenForAuthorization. The token
        /// request carries it so the server can check it against the challenge sent earlier.
        /// </summary>
        private string _codeVerifier;
        /// <summary>
        /// Holds the last state value sent out; IsValidAuthenticationResult rejects a callback
        /// whose state differs.
        /// </summary>
        private string _state;

        public IdentityService(IEnvironmentConfiguration config,
            IHttpClientFactory httpClientFactory, IWebAuthenticator webAuthenticator)
        {
            _config = config;
            _httpClientFactory = httpClientFactory;
            _webAuthenticator = webAuthenticator;
        }

        public Task<UserInfoContract> GetUserInfo(string accessToken)
        {
            // Sends the access token as a Bearer header to oauth2/userInfo, relative to
            // CognitoAuthUrl. Failures surface through HandleError.
            return GetRequest<UserInfoContract>("oauth2/userInfo", accessToken);
        }

        public async Task<UserInfoContract> GetCognitoUserInfo(string accessToken)
        {
            // Anonymous credentials are enough because GetUser is authorized by the access token
            // in the request. The region is fixed to eu-west-1.
            var cisp = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), RegionEndpoint.EUWest1);
            var userDetail = new UserInfoContract();

            var result = await cisp.GetUserAsync(new GetUserRequest() { AccessToken = accessToken });

            var userAttributes = result.UserAttributes;
            // Attributes with other names are skipped, and fields whose attribute is absent keep
            // their defaults. The sub attribute becomes UserName.
            foreach (var userAttribute in userAttributes)
            {
                if(userAttribute.Name == "email")
                {
                    userDetail.Email = userAttribute.Value;
                }else if(userAttribute.Name == "sub")
                {
                    userDetail.UserName = userAttribute.Value;
                }else if(userAttribute.Name == "phone_number")
                {
                    userDetail.Phone = userAttribute.Value;
                }else if(userAttribute.Name == "given_name")
                {
                    userDetail.GivenName = userAttribute.Value;
                }else if (userAttribute.Name == "family_name")
                {
                    userDetail.FamilyName = userAttribute.Value;
                }
                else if (userAttribute.Name == "custom:retailerguid")
                {
                    userDetail.RetailerGuid = userAttribute.Value;
                }
            }

            return userDetail;
        }

        public async Task<string> Authenticate(string authUrl)
        {
            try
            {
                string appCallbackUrl = "ssrapp://";
                
                WebAuthenticatorResult results = await _webAuthenticator
                    .AuthenticateAsync(new Uri(authUrl),
                    new Uri(appCallbackUrl));

                var isAuthenticated = IsValidAuthenticationResult(results);

                if (isAuthenticated)
                {
                    return results.Properties["code"];
                }
            }
            // Use this exception to detect when a user cancels the login flow
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }

            // Reached on an invalid result or on any exception, so callers get null for a cancel,
            // a state mismatch and an error alike.
            return null;
        }

        public string CreateAuthUrl()
        {
            // Both values are regenerated on every call, so only the URL from the most recent call
            // can complete a sign-in on this instance.
            _state = GenerateRandomString();
            _codeVerifier = GenerateRandomString();
            string codeChallenge = CreateChallengeCode(_codeVerifier);
            // The S256 method tells the server to hash the later code_verifier with SHA-256 and
            // compare the result with code_challenge.
            string loginUrl = _config.CognitoAuthUrl +
                $"/oauth2/authorize" +
                $"?response_type=code" +
                $"&state={_state}" +
                $"&client_id={_config.CognitoAppClientId}" +
                $"&redirect_uri=ssrapp://" +
                $"&scope=openid" +
                $"&code_challenge_method=S256" +
                $"&code_challenge={codeChallenge}";

            return loginUrl;
        }

        public string CreateLogoutUrl()
        {
            // Overwrites _state, so calling this between CreateAuthUrl and Authenticate makes the
            // state check fail.
            _state = GenerateRandomString();

            string logOutUrl = _config.CognitoAuthUrl +
                $"/logout" +
                $"?response_type=code" +
                $"&state={_state}" +
                $"&client_id={_config.CognitoAppClientId}" +
                $"&redirect_uri=ssrapp://" +
                $"&scope=openid";

            return logOutUrl;
        }

        public async Task<JsonWebTokenContract> RequestJsonWebTokenForAuthorization(string authorizationCode)
        {
            // Relies on the verifier from the last CreateAuthUrl call; on an instance where that
            // call never ran, it is null.
            var authorizationGrantContent = new AuthorizeGrantContent(authorizationCode, _codeVerifier, "ssrapp://", _config.CognitoAppClientId);

            var jwt = await RequestJsonWebTokens(authorizationGrantContent);
            return jwt;
        }

        public async Task<JsonWebTokenContract> RequestJsonWebTokenForRefreshToken(string refreshToken)
        {
            var refreshGrantContent = new RefreshTokenGrantContent(refreshToken, _config.CognitoAppClientId);

            var jwt = await RequestJsonWebTokens(refreshGrantContent);
            return jwt;
        }

        /// <summary>
        /// Posts the token to /oauth2/revoke as a form; the leading slash resolves from the root of
        /// CognitoAuthUrl's host. Unlike PostRequest, a non-success status raises nothing here.
        /// </summary>
        public async Task RevokeTokens(string refreshToken, string appClientId)
        {
            var httpClient = _httpClientFactory.CreateClient();

            httpClient.BaseAddress = new Uri(_config.CognitoAuthUrl);
            var postData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("token", refreshToken),
                new KeyValuePair<string, string>("client_id", appClientId)
            };

            using var content =
                new FormUrlEncodedContent(postData);
            // Replaces the headers FormUrlEncodedContent set with a single Content-Type of
            // application/x-www-form-urlencoded.
            content.Headers.Clear();
            content.Headers.Add("Content-Type",
                "application/x-www-form-urlencoded");

            var response = await httpClient.PostAsync("/oauth2/revoke", content);
            string responseContent = await response.Content.ReadAsStringAsync();
        }

        private HttpClient GetHttpClient(string accessToken = null)
        {
            var httpClient = _httpClientFactory.CreateClient();

            httpClient.BaseAddress = new Uri(_config.CognitoAuthUrl);

            // A blank or null token sends no Authorization header, which is how PostRequest's
            // token requests go out.
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);
            }

            return httpClient;
        }

        /// <summary>
        /// Always throws, so callers continue only after a successful status. A 401 becomes
        /// UnAuthorizedException. Otherwise the body's error field becomes the message, and an
        /// empty body, which deserializes to null, gives "Request Failed.".
        /// </summary>
        private async Task HandleError(HttpResponseMessage response)
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                throw new UnAuthorizedException();

            var responseBody = await response.Content.ReadAsStringAsync();
            dynamic responseData = JsonConvert.DeserializeObject(responseBody);
            string message = responseData?.error ?? "Request Failed.";
            throw new Exception(message);
        }

        private async Task<T> GetRequest<T>(string uri, string accessToken = "")
        {
            var httpClient = GetHttpClient(accessToken);
            var response = await httpClient.GetAsync(uri).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                await HandleError(response);
            }

            string content = await response.Content.ReadAsStringAsync();
            // Reached only on success, because HandleError always throws.
            var result = JsonConvert.DeserializeObject<T>(content);

            return result;
        }

        private string CreateChallengeCode(string verifierString)
        {
            using var sha256 = SHA256.Create();

            // Example: the 32-byte SHA-256 digest base64url-encodes to 43 characters, because the
            // encoder drops the trailing padding and uses - and _ in place of + and /.
            var challengeBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(verifierString));

            return Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(challengeBytes);
        }

        private string GenerateRandomString()
        {
            return CryptoRandom.CreateUniqueId(32);
        }

        private bool IsValidAuthenticationResult(WebAuthenticatorResult results)
        {
            // True only when code and state are both non-blank and state equals _state. A null
            // result makes the null-conditional yield null, which counts as blank.
            return !(string.IsNullOrWhiteSpace(results?.Properties["code"])
                      || string.IsNullOrWhiteSpace(results?.Properties["state"])
                      || results.Properties["state"] != _state);
        }

        /// <summary>
        /// Form-encodes requestParams, posts them to requestUri relative to CognitoAuthUrl without
        /// a bearer header, and deserializes a successful body into TResponse.
        /// </summary>
        private async Task<TResponse> PostRequest<TResponse>(
            string requestUri,
            IEnumerable<KeyValuePair<string, string>> requestParams
        )
        {
            var httpClient = GetHttpClient();

            using (var content =
                new FormUrlEncodedContent(requestParams))
            {
                content.Headers.Clear();
                content.Headers.Add("Content-Type",
                    "application/x-www-form-urlencoded");

                var response = await httpClient.PostAsync(requestUri, content)
                    .ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await HandleError(response);
                }

                string responseContent = await response.Content.ReadAsStringAsync();
                var entityData = JsonConvert.DeserializeObject<TResponse>(responseContent);

                return entityData;
            }
        }

        private async Task<JsonWebTokenContract> RequestJsonWebTokens(GrantTypeContent requestContent)
        {
            // The grant subclass decides the fields; both the authorization-code and the refresh
            // grants post to oauth2/token.
            var postData = requestContent.ConstructContent();

            var response = await PostRequest<JsonWebTokenContract>("oauth2/token", postData);

            return response;
        }
    }
}

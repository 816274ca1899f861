/*
 * Manages the signed-in user's tokens and the Cognito account flows. Tokens come either from
 * direct Cognito calls (password sign-in) or from the identity service's page-based flow and
 * refresh endpoint. Before the ID, access and refresh tokens are saved to token storage, the ID
 * token is verified against the configured user pool and app client. SetAccessToken is the normal
 * access path: it reads a valid access token, refreshes when none is found, and passes the ID
 * token to the sales API request signer. Logout paths clear stored tokens and cached daily sale
 * entries before anything else runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using Sales.Api.Client.Auth.Interface;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Services;
using Cydarex.Webservice;
using Cydarex.Webservice.Contracts;
using AuthenticationResultType = Amazon.CognitoIdentityProvider.Model.AuthenticationResultType;
using ForgotPasswordRequest = Amazon.CognitoIdentityProvider.Model.ForgotPasswordRequest;


namespace Cydarex.Managers
{
    public class AuthenticationManager : IAuthenticationManager
    {
        /// <summary>
        /// Region name given to the token verifier; the Cognito clients below use
        /// RegionEndpoint.EUWest1 directly.
        /// </summary>
        private const string CognitoRegion = "eu-west-1";

        private readonly IIdentityService _identityService;

        private readonly ITokenStorageService _tokenStorage;

        private readonly ITokenVerifier _tokenVerifier;

        private readonly IMonkeyCacheWrapper _monkeyCache;

        private readonly IEnvironmentConfiguration _config;

        private readonly ISalesApiRequestSigner _salesApiRequestSigner;

        public AuthenticationManager(
            IMonkeyCacheWrapper monkeyCache,
            IEnvironmentConfiguration config,
            ISalesApiRequestSigner salesApiRequestSigner,
            ITokenStorageService tokenStorage,
            IIdentityService identityService,
            ITokenVerifier tokenVerifier)
        {
            _monkeyCache = monkeyCache;
            _config = config;
            _salesApiRequestSigner = salesApiRequestSigner;
            _tokenStorage = tokenStorage;
            _identityService = identityService;
            _tokenVerifier = tokenVerifier;
        }

        /// <summary>
        /// Runs SetAccessToken first so a missing token is refreshed and the signer updated. It
        /// throws UnAuthorizedException if the access token or the ID token is still empty
        /// afterwards. A failed refresh has already thrown from RefreshTokens.
        /// </summary>
        public async Task<string> GetValidIdToken()
        {
            var accessToken = await SetAccessToken();

            if (string.IsNullOrEmpty(accessToken))
            {
                throw new UnAuthorizedException();
            }

            var idtoken = await _tokenStorage.GetIdToken();
            if (string.IsNullOrEmpty(idtoken))
            {
                throw new UnAuthorizedException();
            }
            return idtoken;
        }

        public async Task<string> SetAccessToken(bool testExpired = false)
        {
            // With testExpired the stored access token is skipped, so the refresh path always
            // runs.
            var token = testExpired ? string.Empty : await _tokenStorage.GetValidAccessToken();
            var idToken = await _tokenStorage.GetIdToken();

            // An empty token triggers a refresh, then both tokens are re-read from storage. If the
            // refreshed ID token fails verification, nothing is saved and the re-read values are
            // whatever storage already held.
            if (string.IsNullOrEmpty(token))
            {
                await RefreshTokens(testExpired);
                token = await _tokenStorage.GetValidAccessToken();
                idToken = await _tokenStorage.GetIdToken();
            }

            // The signer receives the ID token, whether or not a refresh happened.
            SetSignerAccessToken(idToken);

            return token;
        }

        public Task<bool> IsUserLoggedIn()
        {
            return _tokenStorage.HasCachedToken();
        }

        public void LogoutOnly()
        {
            // Clears stored tokens and cached sale entries without opening any authentication
            // page.
            ClearUserData();
        }

        public async Task<bool> AuthenticateCognitoUser(string email, string password)
        {
            var isUserAuthenticated = false;
            try
            {
                // Anonymous credentials are used because USER_PASSWORD_AUTH is sent with only the
                // app client id and the user's credentials.
                var client = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), Amazon.RegionEndpoint.EUWest1);
                var request = new InitiateAuthRequest
                {
                    ClientId = _config.CognitoAppClientId,
                    AuthFlow = AuthFlowType.USER_PASSWORD_AUTH,
                };
                request.AuthParameters.Add("USERNAME", email);
                request.AuthParameters.Add("PASSWORD", password);

                var initiateAuthResponse = await client.InitiateAuthAsync(request);
                if (initiateAuthResponse != null)
                {
                    // A NEW_PASSWORD_REQUIRED challenge is reported as an error here;
                    // CognitoUserResetPassword is the path that answers that challenge.
                    if (initiateAuthResponse.ChallengeName == ChallengeNameType.NEW_PASSWORD_REQUIRED)
                    {
                        throw new ApiClientException(ErrorMessageConstants.MessageNewPasswordReuired);
                    }

                    var authenticationResult = initiateAuthResponse.AuthenticationResult;
                    // Returns true only when Cognito gives an authentication result whose ID token
                    // verifies and whose tokens save; a response without a result leaves false.
                    if (authenticationResult != null)
                    {
                        isUserAuthenticated = await SaveVerifiedCognitoToken(authenticationResult);
                    }
                }
                else
                {
                    throw new ApiClientException(ErrorMessageConstants.MessageGenericError);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the ApiClientExceptions thrown above, is rewrapped as a
                // new ApiClientException carrying only the message, so callers see one exception
                // type.
                throw new ApiClientException(ex.Message);
            }

            return isUserAuthenticated;
        }

        /// <summary>
        /// Signs in with SRP using the old password. If Cognito answers with NEW_PASSWORD_REQUIRED,
        /// the challenge is answered with the new password. Otherwise the password is changed
        /// through ChangePasswordAsync on the user that has just signed in. Tokens from either path
        /// are not written to token storage.
        /// </summary>
        public async Task<bool> CognitoUserResetPassword(string username, string oldPassword, string newPassword)
        {
            var isUserAuthenticated = false;
            var client = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), Amazon.RegionEndpoint.EUWest1);
            var cognitoUserPool = new CognitoUserPool(_config.CognitoUserPoolId, _config.CognitoAppClientId, client);
            var cognitoUser = new CognitoUser(username, _config.CognitoAppClientId, cognitoUserPool, client);

            InitiateSrpAuthRequest authRequest = new InitiateSrpAuthRequest
            {
                Password = oldPassword
            };

            try
            {
                var authResponse = await cognitoUser.StartWithSrpAuthAsync(authRequest).ConfigureAwait(false);
                if (authResponse != null)
                {
                    if (authResponse.ChallengeName == ChallengeNameType.NEW_PASSWORD_REQUIRED)
                    {
                        isUserAuthenticated = await RespondToNewPasswordRequired(cognitoUser, authResponse, newPassword);
                    }
                    else
                    {
                        await cognitoUser.ChangePasswordAsync(oldPassword, newPassword);
                        isUserAuthenticated = true;
                    }
                }
                else
                {
                    throw new ApiClientException(ErrorMessageConstants.MessageGenericError);
                }
            }
            catch (NotAuthorizedException e)
            {
                throw new ApiClientException(e.Message);
            }
            catch (UserNotFoundException e)
            {
                throw new ApiClientException(e.Message);
            }
            catch (UserNotConfirmedException e)
            {
                throw new ApiClientException(e.Message);
            }
            catch (OperationCanceledException ex)
            {
                throw new ApiClientException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new ApiClientException(ex.Message);
            }

            return isUserAuthenticated;
        }

        /// <summary>
        /// Answers the challenge using the session id from the SRP response. It either returns
        /// true, when Cognito returns an authentication result, or throws ApiClientException,
        /// including for the generic error thrown inside the try.
        /// </summary>
        private async Task<bool> RespondToNewPasswordRequired(CognitoUser cognitoUser,
            AuthFlowResponse authFlowResponse,
            string newPassword)
        {
            var isUserAuthenticated = false;

            try
            {
                var authResponse = await cognitoUser.RespondToNewPasswordRequiredAsync(
                    new Amazon.Extensions.CognitoAuthentication.RespondToNewPasswordRequiredRequest
                    {
                        SessionID = authFlowResponse.SessionID,
                        NewPassword = newPassword
                    });

                if (authResponse.AuthenticationResult != null)
                {
                    isUserAuthenticated = true;
                }
                else
                {
                    throw new ApiClientException(ErrorMessageConstants.MessageGenericError);
                }
            }
            catch (AmazonCognitoIdentityProviderException e)
            {
                throw new ApiClientException(e.Message);
            }
            catch (Exception ex)
            {
                throw new ApiClientException(ex.Message);
            }

            return isUserAuthenticated;
        }

        /// <summary>
        /// Starts Cognito's forgot-password flow for the user name and returns the response
        /// unchanged. The confirmation code Cognito sends goes to ConfirmForgotPassword later.
        /// </summary>
        public async Task<ForgotPasswordResponse> ForgotPassword(string username)
        {
            ForgotPasswordResponse forgotPasswordResponse;
            try
            {
                var client = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), Amazon.RegionEndpoint.EUWest1);
                var forgotPasswordRequest = new ForgotPasswordRequest();
                forgotPasswordRequest.Username = username;
                forgotPasswordRequest.ClientId = _config.CognitoAppClientId;
                forgotPasswordResponse = await client.ForgotPasswordAsync(forgotPasswordRequest).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ApiClientException(ex.Message);
            }
            return forgotPasswordResponse;
        }

        /// <summary>
        /// Finishes the forgot-password flow: Cognito checks validationCode for the user and sets
        /// newPassword. Any failure becomes ApiClientException with the message.
        /// </summary>
        public async Task<ConfirmForgotPasswordResponse> ConfirmForgotPassword(string validationCode, string username, string newPassword)
        {

            ConfirmForgotPasswordResponse confirmForgotPasswordResponse;
            try
            {
                var client = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), Amazon.RegionEndpoint.EUWest1);
                var request = new ConfirmForgotPasswordRequest
                {
                    ClientId = _config.CognitoAppClientId,
                    ConfirmationCode = validationCode,
                    Username = username,
                    Password = newPassword
                };
                confirmForgotPasswordResponse = await client.ConfirmForgotPasswordAsync(request).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ApiClientException(ex.Message);
            }
            return confirmForgotPasswordResponse;

        }

        /// <summary>
        /// Signs the user out locally and returns the identity service's logout URL, or an empty
        /// string when that is null. Unlike LogoutAndShowAuthenticationPage, it starts no
        /// authentication.
        /// </summary>
        public string GenerateForgotPasswordLink()
        {
            ClearUserData();
            var logoutUrl = _identityService.CreateLogoutUrl();
            return logoutUrl ?? string.Empty;
        }

        public async Task<bool> LogoutAndShowAuthenticationPage()
        {
            // Local data is cleared before the page flow, so old tokens are gone even if the new
            // authentication fails.
            ClearUserData();

            var logoutUrl = _identityService.CreateLogoutUrl();
            return await TryAuthenticateAndSaveToken(logoutUrl);
        }

        /// <summary>
        /// Returns true only when the page flow yields an auth code and the tokens exchanged for it
        /// verify and save.
        /// </summary>
        public async Task<bool> ShowAuthenticationPage()
        {
            var authUrl = _identityService.CreateAuthUrl();
            return await TryAuthenticateAndSaveToken(authUrl);
        }

        private void SetSignerAccessToken(string accessToken)
        {
            _salesApiRequestSigner.RefeshCognitoAuth(accessToken);
        }

        private void ClearUserData()
        {
            _tokenStorage.RemoveCachedTokens();
            ClearCachedEntries();
        }

        /// <summary>
        /// Removes the seven cache entries sale_entry_day_0 through sale_entry_day_6, built with
        /// the same format string.
        /// </summary>
        private void ClearCachedEntries()
        {
            var keys = new List<string>
            {
                string.Format("sale_entry_day_{0}", 0),
                string.Format("sale_entry_day_{0}", 1),
                string.Format("sale_entry_day_{0}", 2),
                string.Format("sale_entry_day_{0}", 3),
                string.Format("sale_entry_day_{0}", 4),
                string.Format("sale_entry_day_{0}", 5),
                string.Format("sale_entry_day_{0}", 6),
            };
            _monkeyCache.RemoveFromCache(keys.ToArray());
        }

        /// <summary>
        /// Exchanges the cached refresh token for new tokens through the identity service. Any
        /// failure, including a token that cannot be exchanged, becomes
        /// UnAuthorizedException("Refresh Token Failed.").
        /// </summary>
        private async Task<bool> RefreshTokens(bool testExpired = false)
        {
            try
            {
                var expiredRefreshToken = "EXPIRED_REFRESH_TOKEN_PLACEHOLDER";
                var refreshToken = await _tokenStorage.GetCachedRefreshToken();
                // With testExpired, a fixed string is sent in place of the cached refresh token.
                if (testExpired) refreshToken = expiredRefreshToken;
                var jsonWebToken = await _identityService.RequestJsonWebTokenForRefreshToken(refreshToken);

                // The response may carry no refresh token, and then the one just used is kept, so
                // storage still gets a complete set of three tokens.
                if (string.IsNullOrWhiteSpace(jsonWebToken.RefreshToken))
                {
                    jsonWebToken.RefreshToken = refreshToken;
                }

                var isTokenVerified = await SaveVerifiedToken(jsonWebToken);
                return isTokenVerified;
            }
            catch (Exception)
            {
                throw new UnAuthorizedException("Refresh Token Failed.");
            }
        }

        /// <summary>
        /// Storage is written only after the ID token verifies, so an unverified set never replaces
        /// existing tokens. It returns false when verification fails, otherwise the result of
        /// TrySaveTokens.
        /// </summary>
        private async Task<bool> SaveVerifiedToken(JsonWebTokenContract jwt)
        {
            var verifyResult = await _tokenVerifier.VerifyIdToken(jwt.IDToken, _config.CognitoUserPoolId, _config.CognitoAppClientId, CognitoRegion);

            if (verifyResult == Enums.TokenVerificationResult.Verified)
            {
                var cachingTokenSuccessful = await _tokenStorage.TrySaveTokens(jwt.IDToken, jwt.AccessToken, jwt.RefreshToken);
                return cachingTokenSuccessful;
            }
            return false;
        }

        private async Task<bool> TryAuthenticateAndSaveToken(string authenticateUrl)
        {
            var authCode = await _identityService.Authenticate(authenticateUrl);

            // An empty or whitespace auth code ends the flow with false before any token request
            // is made.
            if (string.IsNullOrWhiteSpace(authCode)) return false;

            var jwt = await _identityService.RequestJsonWebTokenForAuthorization(authCode);

            var isTokenVerified = await SaveVerifiedToken(jwt);
            return isTokenVerified;
        }

        /// <summary>
        /// Same verify-then-save rule as SaveVerifiedToken, reading the tokens from a Cognito
        /// AuthenticationResultType instead of the identity service's contract.
        /// </summary>
        private async Task<bool> SaveVerifiedCognitoToken(AuthenticationResultType authenticationResult)
        {
            var verifyResult = await _tokenVerifier.VerifyIdToken(authenticationResult.IdToken, _config.CognitoUserPoolId, _config.CognitoAppClientId, CognitoRegion);
            if (verifyResult == Enums.TokenVerificationResult.Verified)
            {
                var cachingTokenSuccessful = await _tokenStorage.TrySaveTokens(authenticationResult.IdToken, authenticationResult.AccessToken, authenticationResult.RefreshToken);
                return cachingTokenSuccessful;
            }
            return false;
        }
    }
}

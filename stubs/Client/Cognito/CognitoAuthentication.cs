// Stand-in for Amazon.Extensions.CognitoAuthentication: CognitoUserPool and CognitoUser over the identity-provider
// client. A plain sign-in stand-in, no SRP: StartWithSrpAuthAsync sends InitiateAuth with AuthFlow
// USER_PASSWORD_AUTH and the password. A sign-in that yields tokens keeps them on the user (its session), and
// ChangePasswordAsync sends ChangePassword with that session's access token, as the real library does after
// StartWithSrpAuthAsync or RespondToNewPasswordRequiredAsync.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;

namespace Amazon.Extensions.CognitoAuthentication
{
    public class CognitoUserPool
    {
        /// <summary>
        /// The poolID argument is dropped, while the real pool keeps it as PoolID for its own
        /// calls.
        /// </summary>
        public CognitoUserPool(string poolID, string clientID, IAmazonCognitoIdentityProvider provider)
        {
            ClientID = clientID;
            Provider = provider;
        }

        internal string ClientID { get; }
        internal IAmazonCognitoIdentityProvider Provider { get; }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class RespondToNewPasswordRequiredRequest
    {
        public string SessionID { get; set; }
        public string NewPassword { get; set; }
    }

    public class AuthFlowResponse
    {
        public string SessionID { get; set; }
        public ChallengeNameType ChallengeName { get; set; }
        public AuthenticationResultType AuthenticationResult { get; set; }
        public IDictionary<string, string> ChallengeParameters { get; set; }
    }

    public class CognitoUser
    {
        readonly string _username;
        readonly string _clientId;
        readonly string _clientSecret;
        readonly IAmazonCognitoIdentityProvider _provider;

        // The tokens of the last sign-in that gave them (the real library's SessionTokens).
        AuthenticationResultType _sessionTokens;

        public CognitoUser(string userID, string clientID, CognitoUserPool pool, IAmazonCognitoIdentityProvider provider, string clientSecret = null)
        {
            _username = userID;
            _clientId = clientID ?? pool?.ClientID;
            _provider = provider ?? pool?.Provider;
            _clientSecret = clientSecret;
        }

        public async Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest srpRequest)
        {
            if (srpRequest == null || string.IsNullOrEmpty(srpRequest.Password))
                throw new ArgumentNullException(nameof(srpRequest), "Password required for authentication.");

            var request = new InitiateAuthRequest { ClientId = _clientId, AuthFlow = AuthFlowType.USER_PASSWORD_AUTH };
            request.AuthParameters.Add("USERNAME", _username);
            request.AuthParameters.Add("PASSWORD", srpRequest.Password);
            AddSecretHash(request.AuthParameters);

            var response = await _provider.InitiateAuthAsync(request).ConfigureAwait(false);
            return Keep(response.Session, response.ChallengeName, response.AuthenticationResult, response.ChallengeParameters);
        }

        public async Task<AuthFlowResponse> RespondToNewPasswordRequiredAsync(RespondToNewPasswordRequiredRequest newPasswordRequest)
        {
            var request = new RespondToAuthChallengeRequest
            {
                ChallengeName = ChallengeNameType.NEW_PASSWORD_REQUIRED,
                ClientId = _clientId,
                Session = newPasswordRequest.SessionID,
            };
            request.ChallengeResponses.Add("USERNAME", _username);
            request.ChallengeResponses.Add("NEW_PASSWORD", newPasswordRequest.NewPassword);
            AddSecretHash(request.ChallengeResponses);

            var response = await _provider.RespondToAuthChallengeAsync(request).ConfigureAwait(false);
            return Keep(response.Session, response.ChallengeName, response.AuthenticationResult, response.ChallengeParameters);
        }

        public async Task ChangePasswordAsync(string oldPass, string newPass)
        {
            // This checks only that an access token is present and does not check whether it has
            // expired, unlike the real library, which also rejects expired session tokens with
            // NotAuthorizedException.
            if (string.IsNullOrEmpty(_sessionTokens?.AccessToken))
                throw new NotAuthorizedException("User is not authenticated.");

            await _provider.ChangePasswordAsync(new ChangePasswordRequest
            {
                AccessToken = _sessionTokens.AccessToken,
                PreviousPassword = oldPass,
                ProposedPassword = newPass,
            }).ConfigureAwait(false);
        }

        AuthFlowResponse Keep(string session, ChallengeNameType challenge, AuthenticationResultType result, IDictionary<string, string> parameters)
        {
            if (result != null)
                _sessionTokens = result;
            return new AuthFlowResponse
            {
                SessionID = session,
                ChallengeName = challenge,
                AuthenticationResult = result,
                ChallengeParameters = parameters,
            };
        }

        void AddSecretHash(IDictionary<string, string> parameters)
        {
            if (string.IsNullOrEmpty(_clientSecret))
                return;
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_clientSecret));
            parameters["SECRET_HASH"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(_username + _clientId)));
        }
    }
}

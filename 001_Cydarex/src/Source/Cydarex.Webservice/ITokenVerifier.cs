using System.Threading.Tasks;
using Cydarex.Enums;

namespace Cydarex.Webservice
{
    public interface ITokenVerifier
    {
        /// <summary>
        /// Verifies a Cognito ID token: signature against the user pool's keys, expiry and audience (the app client id).
        /// </summary>
        Task<TokenVerificationResult> VerifyIdToken(string token, string userPoolId, string clientId, string region);
    }
}

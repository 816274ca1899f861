using System.Net.Http;

namespace Sales.Api.Client.Auth.Interface
{
    /// <summary>
    /// Authenticates the requests of the Sales API client.
    /// </summary>
    public interface ISalesApiRequestSigner
    {
        /// <summary>
        /// Hands the signer the current Cognito token (the app passes the ID token after each check or refresh).
        /// </summary>
        void RefeshCognitoAuth(string token);

        /// <summary>
        /// Adds the authentication to a request before it is sent.
        /// </summary>
        void SignRequest(HttpRequestMessage request);
    }
}

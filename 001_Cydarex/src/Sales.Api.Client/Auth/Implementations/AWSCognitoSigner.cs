using System.Net.Http;
using Sales.Api.Client.Auth.Interface;

namespace Sales.Api.Client.Auth.Implementations
{
    /// <summary>
    /// Signs Sales API requests with the Cognito token: header "Authorization: &lt;token&gt;" (the raw token, no scheme).
    /// </summary>
    public class AWSCognitoSigner : ISalesApiRequestSigner
    {
        private const string AuthorizationHeader = "Authorization";

        private volatile string _token;

        public void RefeshCognitoAuth(string token)
        {
            _token = token;
        }

        public void SignRequest(HttpRequestMessage request)
        {
            var token = _token;

            request.Headers.Remove(AuthorizationHeader);
            if (!string.IsNullOrWhiteSpace(token))
            {
                request.Headers.TryAddWithoutValidation(AuthorizationHeader, token);
            }
        }
    }
}

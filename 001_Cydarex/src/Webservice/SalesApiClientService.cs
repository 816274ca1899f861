/*
 * Posts a contact-association check to the sales API and returns the response body as a string.
 * SetAccessToken must first return a non-empty value. After that, the stored id token goes, with
 * no prefix, into the Authorization header of a new HttpClient.
 */
using Cydarex.Exceptions;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Managers;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using System;
using System.Text;
using System.Text.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cydarex.Webservice
{
    public class SalesApiClientService : WebserviceBase, ISalesApiClientService
    {
        private readonly IEnvironmentConfiguration _config;
        private readonly IPollyService _pollyService;
        private readonly ITokenStorageService _tokenStorageService;
        private readonly IAuthenticationManager _authenticationManager;
        /// <summary>
        /// Overwritten with the current id token on each call before it is used.
        /// </summary>
        private string _token;

        public SalesApiClientService(IHttpClientFactory httpClientFactory,
            IEnvironmentConfiguration config,
            IPollyService pollyService,
            ITokenStorageService tokenStorageService,
            IAuthenticationManager authenticationManager)
            :base(httpClientFactory)
        {
            _config = config;
            _pollyService = pollyService;
            _tokenStorageService = tokenStorageService;
            _authenticationManager = authenticationManager;
        }

        public async Task<string> ValidateContactAssociation(ContactAssociationParam param)
        {
            string isValidContactAssociation = string.Empty;
            string salesApiUrl = _config.SalesApiBaseUrl + "/alert/ValidateContactAssociation";
            var accessToken = await _authenticationManager.SetAccessToken();

            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                // Thrown outside the try, so it reaches callers as UnAuthorizedException rather
                // than ApiClientException.
                throw new UnAuthorizedException();
            }

            try
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", _token);
                // param is serialized with System.Text.Json and sent as a UTF-8 application/json
                // body to /alert/ValidateContactAssociation under SalesApiBaseUrl.
                var json = JsonSerializer.Serialize(param);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // The POST runs inside the Polly service's WaitAndRetry, and the result is the
                // response that wrapper returns.
                var response = await _pollyService.WaitAndRetry<HttpResponseMessage>(
                    async () => await client.PostAsync(salesApiUrl, content));

                // A non-success status throws nothing, and the method returns an empty string.
                if (response.IsSuccessStatusCode)
                {
                    isValidContactAssociation = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // Serialization, network and retry failures all reach the caller as
                // ApiClientException carrying the original message.
                throw new ApiClientException(ex.Message);
            }

            return isValidContactAssociation;
        }

        protected override string GetBaseAddressUrl()
        {
            return _config.SalesApiBaseUrl;
        }
    }
}

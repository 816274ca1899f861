/*
 * Base for HTTP services whose subclasses supply the base address through GetBaseAddressUrl. Each
 * request method creates a fresh client from the factory, points it at that address, adds the
 * token as the raw Authorization header when one is given, and sends the request. Any non-success
 * status goes to HandleError, which always throws: 401 becomes UnAuthorizedException, 413 an
 * ApiClientException, and anything else a plain Exception carrying the status code.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Cydarex.Exceptions;
using Newtonsoft.Json;

namespace Cydarex.Webservice
{
    public abstract class WebserviceBase
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public WebserviceBase(IHttpClientFactory httpClientFactory)
        {
            if (httpClientFactory == null) throw new ArgumentNullException(nameof(httpClientFactory));
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Static, so one value is shared by every subclass; it defaults to false.
        /// </summary>
        protected static bool EnableUat { get; set; } = false;

        protected abstract string GetBaseAddressUrl();

        /// <summary>
        /// Serializes body to JSON, so a null body is sent as "null". Response text that is an
        /// integer is read as a status flag: "0" throws PostRequestException, while "1" or "-5"
        /// pass; non-numeric or empty text is ignored.
        /// </summary>
        public async Task PostRequest(string uri, string idToken = "", object body = null)
        {
            var httpClient = GetHttpClient(idToken);
            var bodySerialized = JsonConvert.SerializeObject(body);
            var content = new StringContent(bodySerialized, Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(uri, content).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) await HandleError(response);

            var responsecontent = await response?.Content.ReadAsStringAsync();

            if (!string.IsNullOrWhiteSpace(responsecontent) && int.TryParse(responsecontent, out int responseStatus))
            {
                var isSuccessful = Convert.ToBoolean(responseStatus);
                if (!isSuccessful) throw new PostRequestException();
            }
        }

        /// <summary>
        /// Sends the given content as is and returns the response unread, leaving the caller to
        /// read and dispose it.
        /// </summary>
        public async Task<HttpResponseMessage> PostRequest(string uri, string idToken = "", HttpContent content = null)
        {
            var httpClient = GetHttpClient(idToken);

            var response = await httpClient.PostAsync(uri, content).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) await HandleError(response);
            return response;
        }

        public async Task<T> GetRequest<T>(string uri, string idToken = "")
        {
            var httpClient = GetHttpClient(idToken);
            var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) await HandleError(response);

            var content = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject<T>(content);
            return result;
        }

        protected async Task<HttpResponseMessage> GetRequest(string uri, string idToken = "")
        {
            var httpClient = GetHttpClient(idToken);
            var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) await HandleError(response);
            return response;
        }


        /// <summary>
        /// The token string is sent verbatim with no scheme prefix; a null, empty or whitespace
        /// token, including the "" default of the public methods, sends no Authorization header.
        /// </summary>
        private HttpClient GetHttpClient(string idToken = null)
        {
            var httpClient = _httpClientFactory.CreateClient();
            httpClient.BaseAddress = new Uri(GetBaseAddressUrl()); ;

            if (!string.IsNullOrWhiteSpace(idToken))
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", idToken);
            }

            return httpClient;
        }

        private async Task HandleError(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new UnAuthorizedException();
            if (response.StatusCode == HttpStatusCode.RequestEntityTooLarge)
            {
                throw new ApiClientException("Request cannot be processed. Media size is too large(10MB Maximum).");
            }
            // A 500 response, for example, gives "Request failed with status code: 500".
            var errorMessage = $"Request failed with status code: {(int?)response?.StatusCode}";
            throw new Exception(errorMessage);
        }

    }
}

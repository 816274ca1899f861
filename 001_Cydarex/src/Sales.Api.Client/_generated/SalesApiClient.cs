/*
 * Calls the Sales API over HTTP: retailer info, collection-period values, missing sales, and
 * posting a sales value. Each operation builds a relative path and passes it to `SendAsync`.
 * `SendAsync` joins the path to the normalized base URL, asks for JSON, attaches any body, lets
 * the signer add its header, and reads the whole answer. A non-2xx status or an unreadable body
 * becomes an `ApiException` carrying the status and the response text. An empty body yields the
 * type's default value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sales.Api.Client.Auth.Interface;

namespace Sales.Api.Client._generated
{
    /// <summary>
    /// Every method returns a task that fails with `ApiException` on a non-2xx answer.
    /// </summary>
    public interface ISalesAPIClient
    {
        /// <summary>GET RetailerInfo/{retailerGuid}</summary>
        Task<RetailerInformationResponse> RetailerInfoAsync(Guid retailerGuid);

        /// <summary>GET ValuesGrid/{retailerId}: the values of the retailer's last complete collection period.</summary>
        Task<ICollection<ValueGridResponse>> ValuesGridAsync(int retailerId);

        /// <summary>GET ValuesGrid/{retailerId}?date=yyyy-MM-dd: the values of the collection period holding the date.</summary>
        Task<ICollection<ValueGridResponse>> ValuesGridAsync(int retailerId, DateTime? date);

        /// <summary>GET MissingSales/{retailerId}</summary>
        Task<ICollection<MissingSalesResponse>> MissingSalesAsync(int retailerId);

        /// <summary>POST Sales</summary>
        Task<bool> SalesAsync(InsertAuditInput input);
    }

    /// <summary>
    /// REST client of the Sales API. JSON property names are the C# names; dates are sent as ISO 8601 UTC.
    /// Every request is signed by the <see cref="ISalesApiRequestSigner"/>; a non-2xx answer throws <see cref="ApiException"/>.
    /// </summary>
    public class SalesApiClient : ISalesAPIClient
    {
        /// <summary>
        /// Used both as the Accept header and as the media type of request bodies.
        /// </summary>
        private const string JsonMediaType = "application/json";

        // Dates go out as the date and time they hold, marked UTC ("2020-04-30T00:00:00Z"), whatever their Kind.
        private static readonly JsonSerializerSettings _requestSettings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'",
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };

        /// <summary>
        /// Response dates keep the kind written in the JSON: a trailing Z gives UTC, an offset
        /// gives local time, and no marker gives unspecified.
        /// </summary>
        private static readonly JsonSerializerSettings _responseSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };

        /// <summary>
        /// May be null; `SendAsync` then sends the request without an Authorization header.
        /// </summary>
        private readonly ISalesApiRequestSigner _signer;
        private readonly HttpClient _httpClient;
        private string _baseUrl;

        public SalesApiClient(ISalesApiRequestSigner signer, string baseUrl, HttpClient httpClient)
        {
            _signer = signer;
            // Only the HTTP client is required. A null base URL is accepted and becomes "/".
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            BaseUrl = baseUrl;
        }

        #region Properties

        public string BaseUrl
        {
            get => _baseUrl;
            set => _baseUrl = (value ?? string.Empty).TrimEnd('/') + "/";
        }

        #endregion

        #region Operations

        public Task<RetailerInformationResponse> RetailerInfoAsync(Guid retailerGuid)
        {
            // `Guid.ToString()` gives the hyphenated 36-character form, which escaping leaves
            // unchanged.
            var path = "RetailerInfo/" + Uri.EscapeDataString(retailerGuid.ToString());
            return SendAsync<RetailerInformationResponse>(HttpMethod.Get, path, null);
        }

        public Task<ICollection<ValueGridResponse>> ValuesGridAsync(int retailerId)
        {
            return ValuesGridAsync(retailerId, null);
        }

        public Task<ICollection<ValueGridResponse>> ValuesGridAsync(int retailerId, DateTime? date)
        {
            var path = "ValuesGrid/" + retailerId.ToString(CultureInfo.InvariantCulture);
            if (date.HasValue)
            {
                // Only the calendar date is sent, in invariant digits; the time and kind are
                // dropped. So 30 April 2020 23:00 gives "?date=2020-04-30".
                path += "?date=" + date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }

            return SendAsync<ICollection<ValueGridResponse>>(HttpMethod.Get, path, null);
        }

        public Task<ICollection<MissingSalesResponse>> MissingSalesAsync(int retailerId)
        {
            var path = "MissingSales/" + retailerId.ToString(CultureInfo.InvariantCulture);
            return SendAsync<ICollection<MissingSalesResponse>>(HttpMethod.Get, path, null);
        }

        public async Task<bool> SalesAsync(InsertAuditInput input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Dates in the input go out through the request settings, so each one is marked UTC.
            var body = JsonConvert.SerializeObject(input, _requestSettings);
            var result = await SendAsync<bool?>(HttpMethod.Post, "Sales", body).ConfigureAwait(false);
            // An empty body deserializes to null, which counts as success. Only an explicit JSON
            // false returns false.
            return result ?? true;
        }

        #endregion

        #region Private Methods

        private async Task<T> SendAsync<T>(HttpMethod method, string path, string jsonBody)
        {
            // RelativeOrAbsolute allows a relative URL when the base URL is empty, which then
            // depends on the HTTP client's own base address.
            using (var request = new HttpRequestMessage(method, new Uri(BaseUrl + path, UriKind.RelativeOrAbsolute)))
            {
                request.Headers.Accept.ParseAdd(JsonMediaType);
                if (jsonBody != null)
                {
                    request.Content = new StringContent(jsonBody, Encoding.UTF8, JsonMediaType);
                }

                _signer?.SignRequest(request);

                // `ResponseContentRead` buffers the whole body before returning, so the read below
                // does not wait on the network again.
                using (var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false))
                {
                    var status = (int)response.StatusCode;
                    var responseText = response.Content == null
                        ? string.Empty
                        : await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        // The exception keeps the raw body, so callers can read the API's error
                        // message from `Response`.
                        throw new ApiException($"The HTTP status code of the response was not expected ({status}).", status, responseText);
                    }

                    if (string.IsNullOrWhiteSpace(responseText))
                    {
                        // An empty or whitespace body returns null for reference types and
                        // `bool?`, and zero for value types.
                        return default;
                    }

                    try
                    {
                        return JsonConvert.DeserializeObject<T>(responseText, _responseSettings);
                    }
                    catch (JsonException exception)
                    {
                        // Only JSON errors are wrapped; other failures, such as network
                        // exceptions, propagate unchanged.
                        throw new ApiException("Could not deserialize the response body.", status, responseText, exception);
                    }
                }
            }
        }

        #endregion
    }
}

// Stand-in for AWSSDK.CognitoIdentityProvider (namespace Amazon.CognitoIdentityProvider): the identity-provider
// client, built on the real AWSSDK.Core (RegionEndpoint, AWSCredentials, AmazonServiceException). It speaks the AWS
// JSON 1.1 protocol over HttpClient: POST to the endpoint, header X-Amz-Target: AWSCognitoIdentityProviderService.<Op>,
// Content-Type application/x-amz-json-1.1, the request model as JSON with the AWS member names.
// Endpoint: the AWS_ENDPOINT_URL environment variable when set (as the real SDK honours it), else
// https://cognito-idp.{region}.amazonaws.com/. The calls are unsigned (the app uses anonymous credentials).
// An error answer {"__type":"X","message":"..."} becomes the exception type X below (else the base exception).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CognitoIdentityProvider
{
    /// <summary>
    /// Declares only three operations, while the SDK interface declares every Cognito user-pool
    /// operation; the client's other operations, such as GetUserAsync, are reachable only through
    /// the concrete class.
    /// </summary>
    public interface IAmazonCognitoIdentityProvider : IDisposable
    {
        Task<InitiateAuthResponse> InitiateAuthAsync(InitiateAuthRequest request, CancellationToken cancellationToken = default);
        Task<RespondToAuthChallengeResponse> RespondToAuthChallengeAsync(RespondToAuthChallengeRequest request, CancellationToken cancellationToken = default);
        Task<ChangePasswordResponse> ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonCognitoIdentityProviderClient : IAmazonCognitoIdentityProvider
    {
        const string TargetPrefix = "AWSCognitoIdentityProviderService.";

        static readonly HttpClient http = new HttpClient();

        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new ConstantClassJsonConverter() },
        };

        readonly Uri _endpoint;

        /// <summary>
        /// The credentials argument is ignored and every request goes out unsigned, whereas the SDK
        /// signs requests with these credentials and sends them unsigned only when they are
        /// anonymous.
        /// </summary>
        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
        {
            var configured = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
            _endpoint = !string.IsNullOrWhiteSpace(configured)
                ? new Uri(configured.Trim().TrimEnd('/') + "/")
                : new Uri("https://cognito-idp." + region.SystemName + ".amazonaws.com/");
        }

        public Task<InitiateAuthResponse> InitiateAuthAsync(InitiateAuthRequest request, CancellationToken cancellationToken = default)
            => Invoke<InitiateAuthResponse>("InitiateAuth", request, cancellationToken);

        public Task<RespondToAuthChallengeResponse> RespondToAuthChallengeAsync(RespondToAuthChallengeRequest request, CancellationToken cancellationToken = default)
            => Invoke<RespondToAuthChallengeResponse>("RespondToAuthChallenge", request, cancellationToken);

        public Task<GetUserResponse> GetUserAsync(GetUserRequest request, CancellationToken cancellationToken = default)
            => Invoke<GetUserResponse>("GetUser", request, cancellationToken);

        public Task<ChangePasswordResponse> ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default)
            => Invoke<ChangePasswordResponse>("ChangePassword", request, cancellationToken);

        public Task<ForgotPasswordResponse> ForgotPasswordAsync(ForgotPasswordRequest request, CancellationToken cancellationToken = default)
            => Invoke<ForgotPasswordResponse>("ForgotPassword", request, cancellationToken);

        public Task<ConfirmForgotPasswordResponse> ConfirmForgotPasswordAsync(ConfirmForgotPasswordRequest request, CancellationToken cancellationToken = default)
            => Invoke<ConfirmForgotPasswordResponse>("ConfirmForgotPassword", request, cancellationToken);

        public void Dispose()
        {
        }

        /// <summary>
        /// Each call is sent once and any failure is thrown at once, unlike the SDK client, whose
        /// retry policy resends throttled and server-error requests before it gives up.
        /// </summary>
        async Task<T> Invoke<T>(string operation, object request, CancellationToken cancellationToken) where T : AmazonWebServiceResponse
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            using var message = new HttpRequestMessage(HttpMethod.Post, _endpoint);
            message.Headers.TryAddWithoutValidation("X-Amz-Target", TargetPrefix + operation);
            message.Content = new StringContent(JsonConvert.SerializeObject(request, jsonSettings), Encoding.UTF8);
            message.Content.Headers.Remove("Content-Type");
            message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-amz-json-1.1");

            using var answer = await http.SendAsync(message, cancellationToken).ConfigureAwait(false);
            var body = await answer.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var requestId = answer.Headers.TryGetValues("x-amzn-RequestId", out var ids) ? ids.FirstOrDefault() : null;

            if (!answer.IsSuccessStatusCode)
                throw ToException(answer, body, requestId);

            var result = string.IsNullOrWhiteSpace(body)
                ? Activator.CreateInstance<T>()
                : JsonConvert.DeserializeObject<T>(body, jsonSettings);
            result.HttpStatusCode = answer.StatusCode;
            result.ContentLength = body.Length;
            result.ResponseMetadata = new ResponseMetadata { RequestId = requestId };
            return result;
        }

        static AmazonCognitoIdentityProviderException ToException(HttpResponseMessage answer, string body, string requestId)
        {
            string code = null, text = null;
            try
            {
                var json = JObject.Parse(body);
                code = (string)json["__type"];
                text = (string)(json["message"] ?? json["Message"]);
            }
            catch (JsonException)
            {
            }
            if (string.IsNullOrEmpty(code) && answer.Headers.TryGetValues("x-amzn-ErrorType", out var types))
                code = types.FirstOrDefault()?.Split(':')[0];
            if (!string.IsNullOrEmpty(code))
                code = code.Substring(code.LastIndexOf('#') + 1);

            var status = answer.StatusCode;
            var errorType = (int)status >= 500 ? ErrorType.Receiver : ErrorType.Sender;
            text ??= string.IsNullOrEmpty(code) ? "Request failed with status code " + (int)status : code;

            if (code != null && Factories.TryGetValue(code, out var make))
                return make(text, errorType, code, requestId, status);
            return new AmazonCognitoIdentityProviderException(text, errorType, code, requestId, status);
        }

        /// <summary>
        /// Only these three error codes get their own exception class; any other code, such as
        /// InvalidPasswordException or CodeMismatchException, becomes the base
        /// AmazonCognitoIdentityProviderException, whereas the SDK throws a dedicated exception
        /// type for each modelled error.
        /// </summary>
        static readonly Dictionary<string, Func<string, ErrorType, string, string, HttpStatusCode, AmazonCognitoIdentityProviderException>> Factories = new()
        {
            ["NotAuthorizedException"] = (m, t, c, r, s) => new NotAuthorizedException(m, t, c, r, s),
            ["UserNotFoundException"] = (m, t, c, r, s) => new UserNotFoundException(m, t, c, r, s),
            ["UserNotConfirmedException"] = (m, t, c, r, s) => new UserNotConfirmedException(m, t, c, r, s),
        };
    }

    public class AmazonCognitoIdentityProviderException : AmazonServiceException
    {
        public AmazonCognitoIdentityProviderException(string message) : base(message) { }

        public AmazonCognitoIdentityProviderException(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode) { }
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    public class NotAuthorizedException : AmazonCognitoIdentityProviderException
    {
        public NotAuthorizedException(string message) : base(message) { }
        public NotAuthorizedException(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode) { }
    }

    public class UserNotFoundException : AmazonCognitoIdentityProviderException
    {
        public UserNotFoundException(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode) { }
    }

    public class UserNotConfirmedException : AmazonCognitoIdentityProviderException
    {
        public UserNotConfirmedException(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode) { }
    }
}

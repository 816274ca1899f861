// Stand-in for GraphQL.Client (namespace GraphQL.Client.Http): GraphQLHttpClient, its options, GraphQLHttpRequest and
// the HTTP error. Queries and mutations: Options.PreprocessRequest turns the request into a GraphQLHttpRequest, whose
// ToHttpRequestMessage (overridable) makes the POST of {query, variables, operationName, ...} to Options.EndPoint;
// HttpClient.DefaultRequestHeaders go along. A non-2xx answer throws GraphQLHttpRequestException; else the answer is
// read into GraphQLResponse<T>. Subscriptions run over one websocket per client (GraphQLWebSocket.cs).
// TLS: for a loopback host (127.0.0.1, ::1, localhost) any server certificate is accepted, because the backend
// stand-in (stubs/Server) makes a new self-signed one at each start; other hosts get the normal validation.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Client.Abstractions;

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClientOptions
    {
        public Uri EndPoint { get; set; }

        public Uri WebSocketEndPoint { get; set; }

        public Func<GraphQLRequest, IGraphQLClient, Task<GraphQLHttpRequest>> PreprocessRequest { get; set; } =
            (request, client) => Task.FromResult(request as GraphQLHttpRequest ?? new GraphQLHttpRequest(request));
    }

    public class GraphQLHttpRequest : GraphQLRequest
    {
        public GraphQLHttpRequest(GraphQLRequest other) : base(other)
        {
        }

        public virtual HttpRequestMessage ToHttpRequestMessage(GraphQLHttpClientOptions options, IGraphQLJsonSerializer serializer)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, options.EndPoint)
            {
                Content = new StringContent(serializer.SerializeToString(this), Encoding.UTF8, "application/json"),
            };
            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return message;
        }
    }

    public class GraphQLHttpRequestException : Exception
    {
        public GraphQLHttpRequestException(HttpStatusCode statusCode, HttpResponseHeaders responseHeaders, string content)
            : base($"The HTTP request failed with status code {statusCode} ({(int)statusCode})")
        {
            StatusCode = statusCode;
            ResponseHeaders = responseHeaders;
            Content = content;
        }

        public HttpStatusCode StatusCode { get; }
        public HttpResponseHeaders ResponseHeaders { get; }
        public string Content { get; }
    }

    public partial class GraphQLHttpClient : IGraphQLClient, IDisposable
    {
        // One handler for all clients (the app makes a client per call); each client has its own headers.
        static readonly HttpClientHandler sharedHandler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || request.RequestUri.IsLoopback,
        };

        readonly IGraphQLWebsocketJsonSerializer _serializer;

        public GraphQLHttpClient(string endPoint, IGraphQLWebsocketJsonSerializer serializer)
        {
            Options = new GraphQLHttpClientOptions { EndPoint = new Uri(endPoint) };
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            // The library gives each client its own handler with the normal certificate check;
            // here all clients share one that accepts any certificate from a loopback host.
            HttpClient = new HttpClient(sharedHandler, disposeHandler: false);
        }

        public GraphQLHttpClientOptions Options { get; }

        public HttpClient HttpClient { get; }

        public Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
            => SendHttpRequestAsync<TResponse>(request, cancellationToken);

        public Task<GraphQLResponse<TResponse>> SendMutationAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
            => SendHttpRequestAsync<TResponse>(request, cancellationToken);

        async Task<GraphQLResponse<TResponse>> SendHttpRequestAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken)
        {
            var httpRequest = await Options.PreprocessRequest(request, this).ConfigureAwait(false);
            using var message = httpRequest.ToHttpRequestMessage(Options, _serializer);
            using var answer = await HttpClient.SendAsync(message, cancellationToken).ConfigureAwait(false);
            if (!answer.IsSuccessStatusCode)
            {
                var content = await answer.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                throw new GraphQLHttpRequestException(answer.StatusCode, answer.Headers, content);
            }
            using var stream = await answer.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            return await _serializer.DeserializeFromUtf8StreamAsync<GraphQLResponse<TResponse>>(stream, cancellationToken).ConfigureAwait(false);
        }
    }
}

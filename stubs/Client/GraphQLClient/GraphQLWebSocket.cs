// Stand-in for GraphQL.Client's websocket subscriptions (part of GraphQLHttpClient): the Apollo
// subscriptions-transport-ws protocol, subprotocol "graphql-ws", over System.Net.WebSockets.ClientWebSocket to
// Options.WebSocketEndPoint. Connect: send connection_init, wait for connection_ack. Each subscription: send
// {"id","type":"start","payload": the request after Options.PreprocessRequest}; "data" -> OnNext(GraphQLResponse<T>),
// "error" -> OnError, "complete" -> OnCompleted, "ka" ignored; disposing the subscription sends "stop".
// One background receive loop per client; no automatic reconnect (a later InitializeWebsocketConnection or
// subscription opens a new socket). A lost connection goes to the subscription's exception handler (else OnError).
// EndProcess (tests) disposes every client that opened a websocket, as the end of the app's process closes them.
// TLS: a loopback host's self-signed certificate (the backend stand-in makes one at each start) is accepted;
// any other host gets the normal validation.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Security;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GraphQL.Client.Http
{
    public class GraphQLSubscriptionException : Exception
    {
        public GraphQLSubscriptionException(object error) : base("GraphQL subscription error: " + JsonConvert.SerializeObject(error))
        {
            Error = error;
        }

        public object Error { get; }
    }

    public partial class GraphQLHttpClient
    {
        static readonly TimeSpan AckTimeout = TimeSpan.FromSeconds(30);
        static readonly ConcurrentDictionary<GraphQLHttpClient, bool> withWebsocket = new ConcurrentDictionary<GraphQLHttpClient, bool>();

        readonly object _socketLock = new object();
        readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        readonly ConcurrentDictionary<string, IRoute> _routes = new ConcurrentDictionary<string, IRoute>();
        readonly CancellationTokenSource _closing = new CancellationTokenSource();
        Task<ClientWebSocket> _connecting;
        int _lastId;
        bool _disposed;

        public Task InitializeWebsocketConnection() => Connection();

        public IObservable<GraphQLResponse<TResponse>> CreateSubscriptionStream<TResponse>(GraphQLRequest request, Action<Exception> exceptionHandler)
        {
            return Observable.Create<GraphQLResponse<TResponse>>(observer =>
            {
                var subscription = new Subscription<TResponse>(this, observer, exceptionHandler);
                _ = subscription.StartAsync(request);
                return subscription;
            });
        }

        /// <summary>Tests: the app's process ends, and with it every websocket its clients opened.</summary>
        public static void EndProcess()
        {
            foreach (var client in withWebsocket.Keys)
                client.Dispose();
        }

        public void Dispose()
        {
            withWebsocket.TryRemove(this, out _);
            _disposed = true;
            _closing.Cancel();
            HttpClient.Dispose();
        }

        Task<ClientWebSocket> Connection()
        {
            lock (_socketLock)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(GraphQLHttpClient));
                withWebsocket.TryAdd(this, true);
                if (_connecting == null || _connecting.IsFaulted || _connecting.IsCanceled)
                    _connecting = ConnectAsync();
                return _connecting;
            }
        }

        async Task<ClientWebSocket> ConnectAsync()
        {
            var uri = Options.WebSocketEndPoint ?? new UriBuilder(Options.EndPoint) { Scheme = Options.EndPoint.Scheme == "https" ? "wss" : "ws" }.Uri;
            var socket = new ClientWebSocket();
            socket.Options.AddSubProtocol("graphql-ws");
            // The library's socket keeps the default certificate check for every host, loopback
            // included.
            socket.Options.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || uri.IsLoopback;
            try
            {
                await socket.ConnectAsync(uri, _closing.Token).ConfigureAwait(false);
                var ack = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _ = Task.Run(() => ReceiveLoop(socket, ack));
                await SendAsync(socket, new { type = "connection_init", payload = new { } }).ConfigureAwait(false);
                if (await Task.WhenAny(ack.Task, Task.Delay(AckTimeout)).ConfigureAwait(false) != ack.Task)
                    throw new TimeoutException("The server did not acknowledge the websocket connection.");
                await ack.Task.ConfigureAwait(false);
                return socket;
            }
            catch
            {
                socket.Abort();
                socket.Dispose();
                throw;
            }
        }

        async Task ReceiveLoop(ClientWebSocket socket, TaskCompletionSource<bool> ack)
        {
            Exception failure = null;
            var buffer = new byte[16 * 1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), _closing.Token).ConfigureAwait(false);
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;

                    var bytes = message.ToArray();
                    var envelope = _serializer.DeserializeFromUtf8Bytes<WebSocketMessage<object>>(bytes);
                    switch (envelope?.Type)
                    {
                        case "connection_ack":
                            ack.TrySetResult(true);
                            break;
                        case "connection_error":
                            ack.TrySetException(new GraphQLSubscriptionException(envelope.Payload));
                            break;
                        case "ka":
                            break;
                        default:
                            if (envelope?.Id != null && _routes.TryGetValue(envelope.Id, out var route))
                                route.Receive(envelope.Type, bytes);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                failure = ex;
            }

            failure ??= new WebSocketException(WebSocketError.ConnectionClosedPrematurely, "The GraphQL websocket connection was closed.");
            ack.TrySetException(failure);
            lock (_socketLock)
            {
                if (_connecting != null && _connecting.IsCompletedSuccessfully && _connecting.Result == socket)
                    _connecting = null;
            }
            socket.Dispose();
            if (_disposed)
                return;
            foreach (var route in _routes.Values)
                if (route.Socket == socket)
                    route.Fail(failure);
        }

        async Task SendAsync(ClientWebSocket socket, object message)
        {
            var bytes = _serializer.SerializeToBytes(message);
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, _closing.Token).ConfigureAwait(false);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        sealed class WebSocketMessage<TPayload>
        {
            public string Id { get; set; }
            public string Type { get; set; }
            public TPayload Payload { get; set; }
        }

        interface IRoute
        {
            ClientWebSocket Socket { get; }
            void Receive(string type, byte[] message);
            void Fail(Exception exception);
        }

        sealed class Subscription<TResponse> : IRoute, IDisposable
        {
            readonly GraphQLHttpClient _client;
            readonly IObserver<GraphQLResponse<TResponse>> _observer;
            readonly Action<Exception> _exceptionHandler;
            string _id;
            int _ended;

            public Subscription(GraphQLHttpClient client, IObserver<GraphQLResponse<TResponse>> observer, Action<Exception> exceptionHandler)
            {
                _client = client;
                _observer = observer;
                _exceptionHandler = exceptionHandler;
            }

            public ClientWebSocket Socket { get; private set; }

            public async Task StartAsync(GraphQLRequest request)
            {
                try
                {
                    Socket = await _client.Connection().ConfigureAwait(false);
                    var payload = await _client.Options.PreprocessRequest(request, _client).ConfigureAwait(false);
                    if (Volatile.Read(ref _ended) != 0)
                        return;
                    _id = Interlocked.Increment(ref _client._lastId).ToString();
                    _client._routes[_id] = this;
                    await _client.SendAsync(Socket, new { id = _id, type = "start", payload }).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Fail(ex);
                }
            }

            public void Receive(string type, byte[] message)
            {
                try
                {
                    switch (type)
                    {
                        case "data":
                            var data = _client._serializer.DeserializeFromUtf8Bytes<WebSocketMessage<GraphQLResponse<TResponse>>>(message);
                            if (Volatile.Read(ref _ended) == 0)
                                _observer.OnNext(data.Payload);
                            break;
                        case "error":
                            var error = _client._serializer.DeserializeFromUtf8Bytes<WebSocketMessage<object>>(message);
                            if (End())
                                _observer.OnError(new GraphQLSubscriptionException(error.Payload));
                            break;
                        case "complete":
                            if (End())
                                _observer.OnCompleted();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The observer threw (Rx has detached it already) or the message was unreadable.
                    Report(ex);
                }
            }

            public void Fail(Exception exception)
            {
                if (End())
                    Report(exception);
            }

            public void Dispose()
            {
                if (!End() || _id == null || Socket == null || Socket.State != WebSocketState.Open)
                    return;
                _ = _client.SendAsync(Socket, new { id = _id, type = "stop" }).ContinueWith(t => _ = t.Exception, TaskScheduler.Default);
            }

            void Report(Exception exception)
            {
                if (_exceptionHandler != null)
                    _exceptionHandler(exception);
                else
                    _observer.OnError(exception);
            }

            // Marks the subscription ended (once) and stops routing messages to it.
            bool End()
            {
                if (Interlocked.Exchange(ref _ended, 1) != 0)
                    return false;
                if (_id != null)
                    _client._routes.TryRemove(_id, out _);
                return true;
            }
        }
    }
}

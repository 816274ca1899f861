// Part of the backend stand-in (stubs/Server): the AppSync real-time endpoint GET /graphql/realtime, a websocket speaking
// the Apollo "graphql-ws" protocol as GraphQL.Client does (connection_init → connection_ack, start → data…, stop →
// complete, ka keep-alives). The user comes from the base64 JSON `header` query parameter's "authorization" or from the
// start payload's extensions.authorization.authorization; each start runs its subscription document with GraphQL.NET
// and forwards every result of its stream as {"id","type":"data","payload":{"data":{<root>:{…}}}}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using GraphQL;
using Microsoft.AspNetCore.Http;

namespace Cydarex.Server
{
    public sealed class RealtimeConnection
    {
        private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(60);

        private readonly WebSocket _socket;
        private readonly BackendServer _server;
        private readonly User _headerUser;
        private readonly Channel<string> _outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        private readonly Dictionary<string, List<IDisposable>> _subscriptions = new();

        private RealtimeConnection(WebSocket socket, BackendServer server, User headerUser)
        {
            _socket = socket;
            _server = server;
            _headerUser = headerUser;
        }

        public static async Task HandleAsync(HttpContext ctx, BackendServer server)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                await ctx.Response.WriteAsync("Expected a websocket request.");
                return;
            }
            var protocol = ctx.WebSockets.WebSocketRequestedProtocols.Contains("graphql-ws") ? "graphql-ws" : null;
            using var socket = await ctx.WebSockets.AcceptWebSocketAsync(protocol);
            var connection = new RealtimeConnection(socket, server, server.Auth.UserFromIdToken(AuthorizationOfHeader(ctx.Request.Query["header"])));
            await connection.RunAsync(ctx.RequestAborted);
        }

        /// <summary>The "authorization" of the base64 JSON header parameter (the app does not escape '+', so the query parser made it a space).</summary>
        private static string AuthorizationOfHeader(string header)
        {
            if (string.IsNullOrEmpty(header)) return null;
            try
            {
                var json = JsonSerializer.Deserialize<JsonElement>(Convert.FromBase64String(header.Replace(' ', '+')));
                return json.ValueKind == JsonValueKind.Object ? SalesApi.Str(json, "authorization") : null;
            }
            catch (Exception e) when (e is FormatException or JsonException)
            {
                return null;
            }
        }

        private async Task RunAsync(CancellationToken aborted)
        {
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(aborted);
            var writer = WriteLoopAsync(stop.Token);
            try
            {
                var buffer = new byte[8192];
                while (_socket.State == WebSocketState.Open)
                {
                    using var message = new MemoryStream();
                    WebSocketReceiveResult received;
                    do
                    {
                        received = await _socket.ReceiveAsync(buffer, stop.Token);
                        if (received.MessageType == WebSocketMessageType.Close) return;
                        message.Write(buffer, 0, received.Count);
                    }
                    while (!received.EndOfMessage);
                    await OnMessageAsync(message.ToArray(), stop.Token);
                }
            }
            catch (Exception e) when (e is OperationCanceledException or WebSocketException)
            {
            }
            finally
            {
                lock (_subscriptions)
                {
                    foreach (var subscription in _subscriptions.Values.SelectMany(s => s)) subscription.Dispose();
                    _subscriptions.Clear();
                }
                _outgoing.Writer.TryComplete();
                stop.Cancel();
                try { await writer; } catch (Exception e) when (e is OperationCanceledException or WebSocketException or ObjectDisposedException) { }
                if (_socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                {
                    try { await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); } catch (WebSocketException) { }
                }
            }
        }

        private async Task WriteLoopAsync(CancellationToken stop)
        {
            var keepAlive = Task.Delay(KeepAlive, stop);
            var reader = _outgoing.Reader;
            while (true)
            {
                var next = reader.WaitToReadAsync(stop).AsTask();
                if (await Task.WhenAny(next, keepAlive) == keepAlive)
                {
                    if (stop.IsCancellationRequested) return;
                    Send("{\"type\":\"ka\"}");
                    keepAlive = Task.Delay(KeepAlive, stop);
                }
                if (!await next) return;
                while (reader.TryRead(out var text))
                {
                    await _socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, stop);
                }
            }
        }

        private void Send(string text) => _outgoing.Writer.TryWrite(text);

        private void Send(string id, string type, string payloadJson) =>
            Send("{" + (id == null ? "" : "\"id\":" + JsonSerializer.Serialize(id) + ",") + "\"type\":\"" + type + "\"" + (payloadJson == null ? "" : ",\"payload\":" + payloadJson) + "}");

        private async Task OnMessageAsync(byte[] bytes, CancellationToken stop)
        {
            JsonElement message;
            try { message = JsonSerializer.Deserialize<JsonElement>(bytes); }
            catch (JsonException) { Send(null, "connection_error", "{\"errors\":[{\"message\":\"Invalid message.\"}]}"); return; }
            if (message.ValueKind != JsonValueKind.Object) return;
            var id = SalesApi.Str(message, "id");
            switch (SalesApi.Str(message, "type"))
            {
                case "connection_init":
                    Send(null, "connection_ack", "{\"connectionTimeoutMs\":300000}");
                    Send("{\"type\":\"ka\"}");
                    break;
                case "start":
                    await StartAsync(id, message.TryGetProperty("payload", out var payload) ? payload : default, stop);
                    break;
                case "stop":
                    List<IDisposable> subscriptions;
                    lock (_subscriptions)
                    {
                        if (id == null || !_subscriptions.Remove(id, out subscriptions)) subscriptions = null;
                    }
                    subscriptions?.ForEach(s => s.Dispose());
                    Send(id, "complete", null);
                    break;
                case "connection_terminate":
                    await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
            }
        }

        private async Task StartAsync(string id, JsonElement payload, CancellationToken stop)
        {
            if (id == null || payload.ValueKind != JsonValueKind.Object)
            {
                Send(id, "error", "{\"errors\":[{\"message\":\"A start message needs an id and a payload.\"}]}");
                return;
            }
            var user = _headerUser;
            if (user == null && payload.TryGetProperty("extensions", out var extensions) && extensions.ValueKind == JsonValueKind.Object
                && extensions.TryGetProperty("authorization", out var authorization) && authorization.ValueKind == JsonValueKind.Object)
            {
                user = _server.Auth.UserFromIdToken(SalesApi.Str(authorization, "authorization"));
            }
            if (user == null)
            {
                Send(id, "error", "{\"errors\":[{\"message\":\"Unauthorized\"}]}");
                return;
            }
            var api = _server.GraphQL;
            Inputs variables = null;
            if (payload.TryGetProperty("variables", out var v) && v.ValueKind == JsonValueKind.Object) variables = api.Serializer.ReadNode<Inputs>(v);
            // The operation is read from payload.query, payload.variables and
            // payload.operationName in this stub, unlike AWS AppSync, whose real-time start
            // message carries the query and variables as a JSON-encoded string in payload.data.
            var result = await api.ExecuteAsync(SalesApi.Str(payload, "query"), variables, SalesApi.Str(payload, "operationName"), user, stop);
            if (result.Errors?.Count > 0 && result.Streams == null)
            {
                Send(id, "error", api.Serializer.Serialize(result));
                return;
            }
            if (result.Streams == null)
            {
                // a query or mutation sent over the socket: one answer, then done
                Send(id, "data", api.Serializer.Serialize(result));
                Send(id, "complete", null);
                return;
            }
            // Nothing is sent to acknowledge a subscription once it is registered in this stub,
            // unlike AWS AppSync, which answers each accepted start with a start_ack message
            // before any data for that id.
            var subscriptions = result.Streams.Values.Select(stream => stream.Subscribe(new Forwarder(this, id))).ToList();
            lock (_subscriptions) _subscriptions[id] = subscriptions;
        }

        private sealed class Forwarder : IObserver<ExecutionResult>
        {
            private readonly RealtimeConnection _connection;
            private readonly string _id;

            public Forwarder(RealtimeConnection connection, string id)
            {
                _connection = connection;
                _id = id;
            }

            public void OnNext(ExecutionResult value) => _connection.Send(_id, "data", _connection._server.GraphQL.Serializer.Serialize(value));
            public void OnError(Exception error) => _connection.Send(_id, "error", JsonSerializer.Serialize(new { errors = new[] { new { message = error.Message } } }));
            public void OnCompleted() => _connection.Send(_id, "complete", null);
        }
    }
}

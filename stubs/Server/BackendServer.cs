// Part of the backend stand-in (stubs/Server): the entry. One loopback origin serves every backend of the app — Cognito
// (POST / with X-Amz-Target, JWKS, /oauth2/token), SNS (POST / without X-Amz-Target), the Sales API (/sales/…), the
// Media API (/api/…, /files/…) and GraphQL (/graphql, /graphql/realtime).
// Plain HTTP and TLS share the port: the app builds its subscription address itself as "wss://{host:port}/graphql/realtime"
// (and "https://…/graphql" beside it) from the one host:port it is given, while everything else uses the configured
// http:// URL. So each connection's first byte is peeked: a TLS ClientHello (0x16) goes through Kestrel's TLS layer
// (an SslStream) with a self-signed certificate for 127.0.0.1/localhost made at start; anything else is served as plain HTTP.
// Start it with `dotnet run -- [url]` or `--urls url` (default http://127.0.0.1:5080), or in-process with BackendServer.StartAsync.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Cydarex.Server
{
    public sealed class BackendServer : IAsyncDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        private WebApplication _app;

        private BackendServer(Store store)
        {
            Store = store;
            Auth = new Auth(store);
            GraphQL = new GraphQLApi(this);
        }

        /// <summary>The base URL actually bound, e.g. "http://127.0.0.1:5080" (no trailing slash).</summary>
        public string Url { get; private set; }
        public Store Store { get; }
        public Auth Auth { get; }
        public GraphQLApi GraphQL { get; }
        /// <summary>The lines the server printed (forgot-password codes, sign-ins, sales, page visits, SNS calls…).</summary>
        public IReadOnlyList<string> Log => Store.Log;

        /// <summary>Starts the server on a loopback URL (port 0 picks a free one) with the seed file (default: seed.json beside the assembly).</summary>
        public static async Task<BackendServer> StartAsync(string url = "http://127.0.0.1:0", string seedPath = null)
        {
            var uri = new Uri(url);
            var loopback = uri.Host is "127.0.0.1" or "localhost";
            if (!loopback || uri.Scheme != "http") throw new ArgumentException("The backend stand-in only listens on http://127.0.0.1 or http://localhost.", nameof(url));
            seedPath ??= Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json");

            var server = new BackendServer(Store.Load(seedPath));
            var certificate = MakeCertificate();
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseKestrelHttpsConfiguration();
            builder.Logging.ClearProviders();
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Limits.MaxRequestBodySize = 64 * 1024 * 1024;
                void Listen(ListenOptions listen) => SharePortWithTls(listen, certificate);
                if (uri.Host == "localhost" && uri.Port != 0) kestrel.ListenLocalhost(uri.Port, Listen);
                else kestrel.Listen(IPAddress.Loopback, uri.Port, Listen);
            });

            var app = builder.Build();
            server._app = app;
            app.Use((ctx, next) =>
            {
                // the app joins SalesApiBaseUrl (ending in "/") and "/alert/…": collapse the "//"
                var path = ctx.Request.Path.Value;
                if (path != null && path.Contains("//")) ctx.Request.Path = new PathString(System.Text.RegularExpressions.Regex.Replace(path, "/{2,}", "/"));
                return next(ctx);
            });
            app.UseRouting();
            app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(30) });
            server.Map(app);

            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.Url = $"http://{uri.Host}:{new Uri(address).Port}";
            server.Store.BaseUrl = server.Url;
            return server;
        }

        private void Map(WebApplication app)
        {
            app.MapPost("/", async (HttpContext ctx) =>
            {
                string target = ctx.Request.Headers["X-Amz-Target"];
                if (string.IsNullOrEmpty(target)) return await SnsApi.HandleAsync(ctx, Store);
                const string prefix = "AWSCognitoIdentityProviderService.";
                return target.StartsWith(prefix, StringComparison.Ordinal)
                    ? await Auth.Cognito(ctx, target.Substring(prefix.Length))
                    : Http.Json(new Dictionary<string, string> { ["__type"] = "UnknownOperationException", ["message"] = $"Unknown target {target}." }, 400, Http.AmzJson);
            });
            Auth.Map(app);
            SalesApi.Map(app, this);
            MediaApi.Map(app, this);
            GraphQL.Map(app);
            app.Map("/graphql/realtime", (HttpContext ctx) => RealtimeConnection.HandleAsync(ctx, this));
        }

        /// <summary>Waits until the host is asked to stop (Ctrl+C, SIGTERM or StopAsync).</summary>
        public Task WaitForShutdownAsync() => _app?.WaitForShutdownAsync() ?? Task.CompletedTask;

        public async Task StopAsync()
        {
            if (_app == null) return;
            var app = _app;
            _app = null;
            await app.StopAsync();
            await app.DisposeAsync();
        }

        public async ValueTask DisposeAsync() => await StopAsync();

        /// <summary>
        /// Lets TLS and plain HTTP share a listener: the first middleware peeks the first byte and either goes on into
        /// Kestrel's HTTPS layer or skips it, straight to the HTTP layer captured by the middleware registered after it.
        /// </summary>
        private static void SharePortWithTls(ListenOptions listen, X509Certificate2 certificate)
        {
            listen.Protocols = HttpProtocols.Http1;
            ConnectionDelegate plain = null;
            listen.Use(tls => async connection =>
            {
                var read = await connection.Transport.Input.ReadAsync();
                var isTls = !read.Buffer.IsEmpty && read.Buffer.FirstSpan[0] == 0x16;
                connection.Transport.Input.AdvanceTo(read.Buffer.Start);
                if (read.Buffer.IsEmpty && read.IsCompleted) return;
                await (isTls ? tls : plain)(connection);
            });
            listen.UseHttps(certificate);
            listen.Use(http =>
            {
                plain = http;
                return http;
            });
        }

        private static X509Certificate2 MakeCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=Cydarex backend stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }
    }

    /// <summary>`dotnet run -- [url] [--seed path] [--token-lifetime seconds]` or `--urls url`: starts the server and runs
    /// until Ctrl+C. The token lifetime (default one hour) is that of the pool's app client.</summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            string url = BackendServer.DefaultUrl, seed = null;
            int lifetime = 0;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i].Split(';')[0];
                else if (args[i].StartsWith("--urls=", StringComparison.Ordinal)) url = args[i].Substring(7).Split(';')[0];
                else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[++i];
                else if (args[i] == "--token-lifetime" && i + 1 < args.Length) lifetime = int.Parse(args[++i]);
                else if (!args[i].StartsWith("--", StringComparison.Ordinal) && i == 0) url = args[i];
            }
            var server = await BackendServer.StartAsync(url, seed);
            if (lifetime > 0) server.Store.TokenLifetime = TimeSpan.FromSeconds(lifetime);
            Console.WriteLine($"Cydarex backend stand-in listening on {server.Url} (Ctrl+C to stop)");
            await server.WaitForShutdownAsync();
            await server.StopAsync();
            return 0;
        }
    }

    /// <summary>JSON answers with the C# property names as written (PascalCase), as the app's Newtonsoft clients expect.</summary>
    public static class Http
    {
        public const string AmzJson = "application/x-amz-json-1.1";

        private static readonly JsonSerializerOptions Options = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IResult Json(object value, int status = 200, string contentType = "application/json", params (string Name, string Value)[] headers) =>
            new JsonResult(JsonSerializer.Serialize(value, Options), status, contentType, headers);

        public static IResult Message(int status, string message) => Json(new { message }, status);

        public static IResult Unauthorized() => Message(401, "Unauthorized");

        private sealed class JsonResult : IResult
        {
            private readonly string _json;
            private readonly int _status;
            private readonly string _contentType;
            private readonly (string Name, string Value)[] _headers;

            public JsonResult(string json, int status, string contentType, (string Name, string Value)[] headers)
            {
                _json = json;
                _status = status;
                _contentType = contentType;
                _headers = headers;
            }

            public Task ExecuteAsync(HttpContext ctx)
            {
                ctx.Response.StatusCode = _status;
                ctx.Response.ContentType = _contentType;
                foreach (var (name, value) in _headers) ctx.Response.Headers[name] = value;
                return ctx.Response.WriteAsync(_json);
            }
        }
    }
}

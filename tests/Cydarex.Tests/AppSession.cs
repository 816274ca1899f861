using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cydarex.Host;
using Cydarex.Server;
using Cydarex.Stubs;
using GraphQL.Client.Http;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cydarex.Tests
{
    /// <summary>
    /// The app as a person uses it: the backend stand-in in-process on a free loopback port, the settings pointing the
    /// app at it, a fresh app-data folder, and the app started through MainActivity as stubs/Host does.
    /// </summary>
    public sealed class AppSession : IAsyncDisposable
    {
        public const string DailyUser = "anna.baker@harbourcoffee.test", DailyPassword = "Harbour1!";

        public BackendServer Server { get; private set; }

        /// <summary>
        /// Each session gets its own temporary folder, so sign-in state saved by an earlier test
        /// never carries into this one.
        /// </summary>
        public string AppData { get; } = Directory.CreateTempSubdirectory("cydarex-test-").FullName;

        public static async Task<AppSession> StartAsync(bool withServer = true, string link = null)
        {
            var session = new AppSession();
            // These variables are process-wide, which is why test parallelization is off. They are
            // set before Restart so the app started there sees them.
            Environment.SetEnvironmentVariable("CYDAREX_APPDATA", session.AppData);
            if (withServer)
            {
                session.Server = await BackendServer.StartAsync();
                Environment.SetEnvironmentVariable("CYDAREX_SERVER_URL", session.Server.Url);
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", session.Server.Url);
            }
            else
            {
                // Cleared rather than left alone, because an earlier session in the same process
                // may have pointed them at a server that is now stopped.
                Environment.SetEnvironmentVariable("CYDAREX_SERVER_URL", null);
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", null);
            }
            session.Restart(link);
            return session;
        }

        /// <summary>The app's process ends and starts again (same data, same server).</summary>
        public void Restart(string link = null)
        {
            // The host is stopped first, then the UI thread, GraphQL client and connectivity
            // listeners are torn down. Everything runs in one process, so nothing from the old run
            // may reach the new one.
            AndroidHost.Stop();
            UiThread.EndProcess();
            GraphQLHttpClient.EndProcess();
            Connectivity.ForgetListeners();
            // A test may have left the network off. Every start begins online.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            UiThread.Start();
            // Popups still open from the previous run are popped on the UI thread before the app
            // starts again.
            UiThread.Invoke(() =>
            {
                while (PopupNavigation.Instance.PopupStack.Any())
                    PopupNavigation.Instance.PopAsync();
            });
            StandInConsole.Reset();
            // This static survives a restart in the same process. Clearing it makes the new launch
            // fetch it again.
            App.RetailerInfo = null;
            AndroidHost.Start(link);
        }

        public string Screen => TextScreen.Render();

        /// <summary>Waits until the screen shows the text (the app works in the background meanwhile).</summary>
        public string WaitFor(string text, int seconds = 40)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            string screen;
            // The screen is rendered again on each pass, and the last render goes into the timeout
            // message.
            while (!(screen = Screen).Contains(text))
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException($"'{text}' did not show within {seconds} s. Screen:\n{screen}\nConsole:\n{string.Join("\n", StandInConsole.Lines.TakeLast(20))}");
                Thread.Sleep(100);
            }
            return screen;
        }

        public string WaitForPage(string title, int seconds = 40) => WaitFor("== " + title + " ==", seconds);

        public string Tap(string textOrName) => TextScreen.Tap(textOrName);

        public string Type(string nameOrPlaceholder, string text) => TextScreen.Type(nameOrPlaceholder, text);

        /// <summary>Signs in on the LoginPage from the launcher and waits for the page it lands on.</summary>
        public void SignIn(string email = DailyUser, string password = DailyPassword)
        {
            WaitForPage("Welcome");
            Tap("Sign In");
            WaitFor("PasswordEntry");
            Type("Email", email);
            Type("Password", password);
            TextScreen.Execute("tap Sign In");
        }

        /// <summary>Waits until the condition holds (a printed line, a page of some type, what the server stores...).</summary>
        public void WaitUntil(Func<bool> condition, string what, int seconds = 40)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException($"Not {what} within {seconds} s. Screen:\n{Screen}\nConsole:\n{string.Join("\n", StandInConsole.Lines.TakeLast(20))}");
                Thread.Sleep(100);
            }
        }

        public void WaitForLine(string text) => WaitUntil(() => StandInConsole.Lines.Any(l => l.Contains(text)), $"a line '{text}'");

        /// <summary>The backend stops; StartServerAsync brings it back on the same address, with its seed data and signing key.</summary>
        public Task StopServerAsync() => Server.StopAsync();

        /// <summary>
        /// The old Url is reused because the app is still configured with it. This needs a session
        /// started with a server, since Server is null otherwise.
        /// </summary>
        public async Task StartServerAsync() => Server = await BackendServer.StartAsync(Server.Url);

        public async ValueTask DisposeAsync()
        {
            AndroidHost.Stop();
            // Server is null when the session started without one.
            if (Server != null)
                await Server.StopAsync();
        }
    }
}

/*
 * Exercises the home page and what hangs off it: claim-driven tiles, sales counts, document
 * consent, the error page with helpdesk actions, page-visit tracking and SNS push registration,
 * all against the in-process server. SignInToHome and WaitForHome are internal so other test
 * classes can reuse them to reach a loaded home. Tests change the server's store under its Sync
 * lock, then pull to refresh or restart the app so the client reads it again. The push tests set
 * AWS credential environment variables and clear them in finally, because environment variables
 * are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Cydarex.Constants;
using Cydarex.Host;
using Cydarex.Server;
using Cydarex.Stubs;
using Cydarex.ViewModels;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>The home page, document consent, error details and helpdesk, page visits and push registration.</summary>
    public class HomeJobTests
    {
        /// <summary>
        /// Maps each claim to the caption of the tile it enables; AssertTilesOf checks all ten
        /// entries in both directions.
        /// </summary>
        static readonly Dictionary<string, string> TileOfClaim = new()
        {
            [ClaimsValues.CanEditDailySales] = "Daily Sales", [ClaimsValues.CanEditSalesHistory] = "Sales History",
            [ClaimsValues.CanViewRetailerReports] = "Retailer Reports", [ClaimsValues.CanViewBenchmarks] = "Benchmarks",
            [ClaimsValues.CanViewMessages] = "Messages", [ClaimsValues.CanViewAnnouncements] = "Centre News",
            [ClaimsValues.CanViewStaffCard] = "Staff Card", [ClaimsValues.CanViewDocuments] = "Documents",
            [ClaimsValues.CanViewEvents] = "Events", [ClaimsValues.CanViewDiscounts] = "Discounts",
        };

        /// <summary>Signs in, accepts the centre's document and waits until the home page has loaded.</summary>
        internal static string SignInToHome(AppSession app, string email = AppSession.DailyUser, string password = AppSession.DailyPassword)
        {
            app.SignIn(email, password);
            app.WaitFor("Document for consent");
            app.Tap("Continue");
            // The caller gets the home screen text back, so tile and count assertions can run on
            // it directly.
            return WaitForHome(app);
        }

        internal static string WaitForHome(AppSession app)
        {
            // Home counts as loaded only once the "== Home ==" header shows and no busy marker
            // remains.
            app.WaitUntil(() => app.Screen is var s && !s.Contains("[busy]") && s.Contains("== Home =="), "home loaded");
            return app.Screen;
        }

        /// <summary>The tiles on the screen are exactly those of the user's claims.</summary>
        static void AssertTilesOf(AppSession app, string email, string screen)
        {
            // Tiles render as "> " plus the caption; trailing whitespace is trimmed so whole lines
            // compare exactly.
            var lines = screen.Split('\n').Select(l => l.TrimEnd()).ToList();
            var claims = app.Server.Store.Users.Single(u => u.Email == email).Claims;
            // A tile must show exactly when the user holds its claim: a missing tile or an extra
            // one both fail, with the caption as the message.
            foreach (var (claim, tile) in TileOfClaim)
                Assert.True(claims.Contains(claim) == lines.Contains("> " + tile), tile);
            // Notifications is expected whatever the claims are.
            Assert.Contains("> Notifications", lines);
        }

        static void AssertAlert(AppSession app, string message)
        {
            // Waits for the alert text, then dismisses it with Ok so the next tap reaches the page
            // beneath.
            app.WaitFor(message);
            app.Tap("Ok");
        }

        [Fact]
        public async Task Home_ShowsTheClaimedTiles_CountsFromTheSalesApi_StaffCardState_AndReloadsOnPull()
        {
            await using var app = await AppSession.StartAsync();
            var home = SignInToHome(app);
            AssertTilesOf(app, AppSession.DailyUser, home);
            Assert.Contains("Staff card: Verified", home);
            Assert.Contains("> 7 days", home);
            Assert.Contains("> 9 days", home); // the seed leaves nine days of Harbour Coffee's history missing

            var store = app.Server.Store;
            lock (store.Sync)
            {
                var retailer = store.Retailers.Single(r => r.RetailerName == "Harbour Coffee");
                // Writes "800" for Harbour Coffee from two days before the last complete week's
                // start through its end, keyed by retailer id, 1 and day; after a refresh "> 8
                // days" shows and "> 7 days" is gone.
                var week = Periods.LastComplete(retailer, DateTime.Today);
                for (var day = week.Start.AddDays(-2); day <= week.End; day = day.AddDays(1))
                    store.Sales[(retailer.RetailerID, 1, day)] = "800";
            }
            TextScreen.Refresh();
            app.WaitFor("> 8 days");
            Assert.DoesNotContain("> 7 days", app.Screen);

            // the page initialised while offline is not left busy: back online, it can be pulled again
            var homeModel = UiThread.Invoke(() => (PageViewModelBase)TextScreen.CurrentPage.BindingContext);
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            app.WaitUntil(() => UiThread.Invoke(() => homeModel.IsNetworkOffline), "offline");
            // Initialize runs on the UI thread while offline; once back online the loop keeps
            // pulling until Refresh reports "pulled to refresh", meaning the refresh control is
            // enabled again.
            UiThread.Invoke(() => homeModel.Initialize());
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            app.WaitUntil(() => TextScreen.Refresh() == "pulled to refresh", "pull-to-refresh enabled again");
            WaitForHome(app);

            app.Tap("Notifications");
            AssertAlert(app, "This feature is coming soon.");
        }

        [Fact]
        public async Task SalesTiles_AreRefusedForWeeklyMonthlyAndNotParticipatingRetailers()
        {
            // Each of these users still sees the tiles of their claims, but both sales tiles
            // answer with the same refusal alert instead of opening.
            foreach (var (email, password) in new[] { ("chloe.davies@northwind.test", "Northwind1!"), ("david.evans@lumen.test", "Lumen123!") })
            {
                await using var app = await AppSession.StartAsync();
                AssertTilesOf(app, email, SignInToHome(app, email, password));
                app.Tap("Daily Sales");
                AssertAlert(app, ErrorMessageConstants.MessageSalesAccessForOtherThanDailyCollectionType);
                app.Tap("Sales History");
                AssertAlert(app, ErrorMessageConstants.MessageSalesAccessForOtherThanDailyCollectionType);
            }

            await using var ben = await AppSession.StartAsync();
            // Set before Ben signs in, so Daily Sales answers with the participation alert
            // instead.
            lock (ben.Server.Store.Sync)
                ben.Server.Store.Retailers.Single(r => r.RetailerName == "Page & Quill Books").IsCurrentlyParticipating = false;
            AssertTilesOf(ben, "ben.carter@pagequill.test", SignInToHome(ben, "ben.carter@pagequill.test", "PageQuill1!"));
            ben.Tap("Daily Sales");
            AssertAlert(ben, "Your retailer is not currently participating.");
        }

        [Fact]
        public async Task DocumentConsent_OnHomeAndFromDocuments_OpenShowsIt_ContinueRecordsIt()
        {
            await using var app = await AppSession.StartAsync();
            app.SignIn();
            app.WaitForPage("Document for consent");
            app.Tap("Open");
            var viewer = app.WaitForPage("Document Viewer");
            // The viewer shows the document's server URL in URL-encoded form, so the expected text
            // is encoded the same way.
            Assert.Contains(HttpUtility.UrlEncode(app.Server.Url + "/files/documents/fire-safety-procedures.pdf"), viewer);
            app.Tap("Close");
            app.WaitForPage("Document for consent");
            // Going back from the consent page reaches home without recording consent, so
            // Documents shows the consent page again.
            AndroidHost.Back();
            app.WaitForPage("Home");

            app.Tap("Documents");
            app.WaitForPage("Document for consent");
            app.Tap("Continue");
            app.WaitUntil(() => TextScreen.CurrentPage.GetType().Name == "DocumentsLinksPage", "on the documents page");
            var anna = app.Server.Store.Users.Single(u => u.Email == AppSession.DailyUser);
            // Continue stores the pair of the user's Sub and the document key in Consents.
            Assert.Contains((anna.Sub, "documents/fire-safety-procedures.pdf"), app.Server.Store.Consents);

            // After a restart the stored consent lets Documents open straight on its page.
            app.Restart();
            WaitForHome(app);
            app.Tap("Documents");
            app.WaitUntil(() => TextScreen.CurrentPage.GetType().Name == "DocumentsLinksPage", "straight on the documents page");
        }

        [Fact]
        public async Task ErrorDetails_ListTheMessages_MoreInformation_AndTheHelpdeskByEmailAndPhone()
        {
            await using var app = await AppSession.StartAsync();
            SignInToHome(app);
            // With the server stopped the refresh fails, and the error details show "Connection
            // refused".
            await app.StopServerAsync();
            TextScreen.Refresh();
            app.WaitFor("Something went wrong. Pull down to try again.");
            app.Tap("See details");
            app.WaitForPage(ErrorMessageConstants.TitleDefaultPopupMessage);
            app.WaitFor("Connection refused");
            app.Tap("More information");
            var info = app.WaitForPage("More information");
            // More information lists the user, centre, retailer and the version joined to the
            // build with a dot.
            foreach (var text in new[] { AppSession.DailyUser, "Riverside Shopping Centre", "Harbour Coffee", $"{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}" })
                Assert.Contains(text, info);
            app.Tap("Email helpdesk");
            // The stubs record email and phone actions as console lines, which these waits match.
            app.WaitForLine("Email: compose to " + HelpdeskInfoConstants.Email);
            app.Tap("Call helpdesk");
            app.WaitForLine("PhoneDialer: open " + HelpdeskInfoConstants.ContactNumber);
        }

        [Fact]
        public async Task PageVisits_EachTileOpensItsPage_AndTheTrackedOnesAreRecorded()
        {
            await using var app = await AppSession.StartAsync();
            SignInToHome(app);
            // A null Visit means the page must open but no recorded visit is awaited for it.
            var pages = new (string Tile, string Page, string Visit)[]
            {
                ("Daily Sales", "DailyEntryPage", null), ("Sales History", "DailyMissingSalesPage", "Historical Sales Page"),
                ("Retailer Reports", "ReportsPage", null), ("Benchmarks", "FootfallSummaryPage", "Benchmarks Page"),
                ("Messages", "ChatPage", "Chat Page"), ("Centre News", "AnnouncementListPage", "Announcements Page"),
                ("Staff Card", "StaffCardPage", null), ("Documents", "DocumentsLinksPage", "Documents and Links Page"),
                ("Events", "EventsPage", "Events List Page"), ("Discounts", "DiscountsPage", "Discounts Page"),
            };
            foreach (var (tile, page, visit) in pages)
            {
                app.Tap(tile);
                app.WaitUntil(() => TextScreen.CurrentPage.GetType().Name == page, "on " + page);
                if (visit != null)
                    app.WaitUntil(() => app.Server.Store.PageVisits.Any(v => v.Email == AppSession.DailyUser && v.PageName == visit), "a visit of " + visit);
                AndroidHost.Back();
                app.WaitForPage("Home");
            }
        }

        /// <summary>
        /// Snapshots the topic ARN of each current SNS subscription under Sync, so the list can be
        /// read after the lock is released.
        /// </summary>
        static List<string> Topics(Store store)
        {
            lock (store.Sync)
                return store.SnsSubscriptions.Values.Select(s => s.TopicArn).ToList();
        }

        [Fact]
        public async Task PushRegistration_EndpointAndTopicsAtSignIn_AndSignOutUnsubscribes()
        {
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test-key");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test-secret");
            try
            {
                await using var app = await AppSession.StartAsync();
                var store = app.Server.Store;
                SignInToHome(app);
                // Exactly one endpoint is registered, and it carries the device's push token.
                var endpoint = Assert.Single(store.SnsEndpoints.Values);
                Assert.Equal(CrossFirebasePushNotification.Current.Token, endpoint.Attributes["Token"]);
                var centreTopic = "arn:aws:sns:eu-west-1:000000000000:app-pipeline-notifications-local-alert-" + store.Centres[0].CentreGUID;
                // The expected topics are each emergency alert's DynamicArn plus the centre topic
                // built from the first centre's GUID, compared sorted so order doesn't matter.
                var expected = store.EmergencyAlerts.Select(a => a.DynamicArn).Append(centreTopic).OrderBy(t => t);
                Assert.Equal(expected, Topics(store).OrderBy(t => t));
                // Every subscription points at that single endpoint.
                Assert.All(store.SnsSubscriptions.Values, s => Assert.Equal(endpoint.Arn, s.Endpoint));

                app.Tap("Staff Card");
                app.WaitForPage("Staff Card");
                app.Tap("Sign out");
                app.Tap("Ok");
                app.WaitForPage("Welcome");
                // Unsubscribing finishes after the sign-out, so it is polled.
                app.WaitUntil(() => !Topics(store).Contains(centreTopic), "unsubscribed from the centre topic");
            }
            finally
            {
                Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", null);
                Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", null);
            }
        }

        [Fact]
        public async Task EmergencyAlerts_AManagersOnlyAlertSkipsAManagerOutsideItsAreas()
        {
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test-key");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test-secret");
            try
            {
                await using var app = await AppSession.StartAsync();
                SignInToHome(app, "chloe.davies@northwind.test", "Northwind1!"); // a manager of area 2
                var topics = Topics(app.Server.Store);
                // A topic is subscribed exactly when the alert's Recipients is "EVERY_ONE"; an
                // alert with any other recipients value must be absent for this user.
                foreach (var alert in app.Server.Store.EmergencyAlerts)
                    Assert.Equal(alert.Recipients == "EVERY_ONE", topics.Contains(alert.DynamicArn));
            }
            finally
            {
                Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", null);
                Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", null);
            }
        }
    }
}

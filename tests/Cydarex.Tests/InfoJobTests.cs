/*
 * Drives the running app through its text screen to check the footfall benchmarks, retailer
 * reports, centre news, and the documents and links pages against a test server whose in-memory
 * store a test may edit first. Each test starts from SignedInAsync, which records consent for
 * every consent-requiring document before signing in, so the app reaches home without a consent
 * prompt. Store edits happen under store.Sync while the server is live. Items, Until, Served and
 * AssertFigures read the rendered text, where list rows start with "  * " and line breaks are
 * compared after "\r" is removed.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Cydarex.Host;
using Cydarex.Server;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>Footfall benchmarks with platform news, retailer reports, centre news, documents and links.</summary>
    public class InfoJobTests
    {
        /// <summary>
        /// Default sign-in for SignedInAsync; the news tests pass AppSession's daily user instead.
        /// </summary>
        internal const string MonthlyUser = "david.evans@lumen.test", MonthlyPassword = "Lumen123!";

        /// <summary>Starts the app and signs in a user who has already consented to the centre's documents; waits for home.</summary>
        internal static async Task<AppSession> SignedInAsync(string email = MonthlyUser, string password = MonthlyPassword)
        {
            var app = await AppSession.StartAsync();
            var store = app.Server.Store;
            // The store is locked because the live server uses it too. The consents must exist
            // before SignIn below, or the app would stop on the consent screen instead of reaching
            // the home page this method waits for.
            lock (store.Sync)
            {
                // First throws if no user has this email. Consent is keyed by the user's sub and
                // each document's S3 key, so the walk through documents, folders and children
                // covers every consent-requiring file; the null check skips children without a
                // document.
                var sub = store.Users.First(u => u.Email == email).Sub;
                foreach (var child in store.Documents.SelectMany(d => d.Folders).SelectMany(f => f.Children).Where(c => c.Document?.RequiresConsent == true))
                    store.Consents.Add((sub, child.Document.S3Key));
            }
            app.SignIn(email, password);
            app.WaitFor("Events");
            return app;
        }

        /// <summary>
        /// Polls every 100 ms and fails the test once the deadline has passed with the condition
        /// still false; the default 30 seconds allows about 300 polls. The condition is checked
        /// before the deadline, so one that already holds returns at once.
        /// </summary>
        internal static void Until(Func<bool> condition, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "the condition was not met in time");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Counts list rows only, which the text screen prefixes with two spaces, an asterisk and a
        /// space.
        /// </summary>
        internal static int Items(string screen) => screen.Split('\n').Count(l => l.StartsWith("  * "));

        /// <summary>The bytes behind the presigned URL that the document viewer shows (wrapped in the Google viewer on Android).</summary>
        static byte[] Served(AppSession app, string screen)
        {
            // Takes the first viewer line; First throws if the viewer rendered none. The query
            // parser decodes the url parameter, and the StartsWith check ties it to this test
            // server's files route before anything is downloaded.
            var shown = screen.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("https://docs.google.com/viewer?url="));
            var url = HttpUtility.ParseQueryString(new Uri(shown).Query)["url"];
            Assert.StartsWith(app.Server.Url + "/files/", url);
            using var http = new HttpClient();
            // The download blocks on .Result; the caller compares these bytes with the stored
            // file.
            return http.GetByteArrayAsync(url).Result;
        }

        /// <summary>The card of one period: site, region and country figures as percentages with one decimal.</summary>
        static void AssertFigures(string screen, string period, double site, double region, double country)
        {
            // Removing carriage returns lets the block joined with "\n" match the screen whatever
            // line endings it uses.
            screen = screen.Replace("\r", "");
            Assert.Contains(period + "\n", screen);
            // The six lines must appear consecutively in this order. Each value is formatted with
            // P1 in the current culture, so 0.25 must appear as that culture's one-decimal
            // percentage text.
            Assert.Contains(string.Join("\n", "Your Location", site.ToString("P1"), "North West", region.ToString("P1"), "United Kingdom", country.ToString("P1")), screen);
        }

        [Fact]
        public async Task Benchmarks_ShowWeekYearAnd2019FiguresForSiteRegionAndCountry_WithPlatformNewsBelow()
        {
            await using var app = await SignedInAsync();
            lock (app.Server.Store.Sync)
            {
                // Single throws unless the store holds exactly one footfall row. The site figures
                // follow from these values: week on week (50000 − 40000) / 40000 = 0.25, year on
                // year (50000 − 62500) / 62500 = −0.2, and against 2019 (50000 − 100000) / 100000
                // = −0.5. The region and country figures asserted below are fixed expectations and
                // are not computed from these four values.
                var footfall = app.Server.Store.Footfall.Single();
                (footfall.LastWeek, footfall.WeekBefore, footfall.SameWeekLastYear, footfall.SameWeek2019) = (50000, 40000, 62500, 100000);
            }
            app.Tap("Benchmarks");
            var screen = app.WaitFor("Week on Week");
            Assert.Contains("Last Updated: ", screen);
            Assert.Contains("50,000", screen);
            AssertFigures(screen, "Week on Week", 0.25, 0.018, 0.012);
            // Each left swipe moves the cards on by one period, so the three periods are checked
            // in order.
            TextScreen.Swipe("left");
            AssertFigures(app.WaitFor("Year on Year"), "Year on Year", -0.2, -0.042, -0.027);
            TextScreen.Swipe("left");
            AssertFigures(app.WaitFor("vs 2019"), "vs 2019", -0.5, -0.115, -0.098);

            // Platform news sits below the cards. After one Load More the list holds six posts and
            // the button is gone, so the second page was the last.
            app.WaitFor("UK footfall rose 1.2 percent");
            app.Tap("Load More Posts");
            screen = app.WaitFor("How we measure footfall");
            Assert.Equal(6, Items(screen));
            Assert.DoesNotContain("Load More Posts", screen);
            app.Tap("Read More...");
            app.WaitFor("and the effect lasted into the following weekend.");
        }

        [Fact]
        public async Task Reports_OpenAReportInTheViewer_RotateIt_AndGoBack()
        {
            await using var app = await SignedInAsync();
            app.Tap("Retailer Reports");
            app.WaitFor("Period");
            app.Tap("Sales performance");
            var screen = app.WaitForPage("Document Viewer");
            // The bytes served behind the viewer's url must equal the stored report file exactly.
            Assert.Equal(app.Server.Store.Files["reports/sales-report.pdf"], Served(app, screen));

            // Rotate switches the display to landscape, and going back must restore portrait, so
            // leaving the viewer undoes its rotation.
            app.Tap("Rotate");
            Assert.Equal(DisplayOrientation.Landscape, DeviceDisplay.MainDisplayInfo.Orientation);
            AndroidHost.Back();
            app.WaitForPage("Retailer Reports");
            Assert.Equal(DisplayOrientation.Portrait, DeviceDisplay.MainDisplayInfo.Orientation);
        }

        [Fact]
        public async Task CentreNews_CropsLongPosts_OpensDetailAndImage_LoadsMore_Refreshes_AndShowsTheCacheOffline()
        {
            // Centre news uses the daily user, whose centre has the posts and the news image
            // checked here.
            await using var app = await SignedInAsync(AppSession.DailyUser, AppSession.DailyPassword);
            app.Tap("Centre News");
            var screen = app.WaitFor("/files/news/centre-news.png");
            // A long post is cut, ends with an ellipsis, and shares its row with the READ MORE
            // link.
            Assert.Contains("the dates for the autumn... | READ MORE", screen);
            app.Tap("READ MORE");
            app.WaitFor("details of how staff can volunteer on the collection points.");
            AndroidHost.Back();

            app.WaitFor("/files/news/centre-news.png");
            app.Tap("centre-news.png");
            app.WaitForPage("ImageDialog");
            AndroidHost.Back();

            // Load More takes the list from five posts to seven and hides the button. A refresh
            // then resets it to the first page of five with the button back.
            app.Tap("Load More Posts");
            screen = app.WaitFor("Staff parking permits");
            Assert.Equal(7, Items(screen));
            Assert.DoesNotContain("Load More Posts", screen);
            TextScreen.Refresh();
            app.WaitFor("Load More Posts");
            Until(() => Items(app.Screen) == 5);

            // Reopening the page with no network shows the five cached posts with Load More
            // disabled. Restoring access enables the button without leaving the page.
            AndroidHost.Back();
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            app.Tap("Centre News");
            screen = app.WaitFor("[Button (disabled): Load More Posts]");
            Assert.Equal(5, Items(screen));
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            app.WaitFor("[Button: Load More Posts]");
        }

        [Fact]
        public async Task DocumentsAndLinks_ShowTheCentreFolders_OpenALinkInTheBrowser_AndADocumentInTheViewer()
        {
            await using var app = await SignedInAsync();
            app.Tap("Documents");
            var screen = app.WaitFor("Centre Information");
            // Each folder is one row that joins the folder name and its children with " | ", so
            // the regexes pin both the folder order and the order of the children in each folder.
            var folders = screen.Split('\n').Where(l => l.StartsWith("  * ")).ToList();
            Assert.Equal(2, folders.Count);
            Assert.Matches(@"^  \* Health and Safety \|.*Fire safety procedures \| Evacuation routes and assembly points \|.*Centre safety portal", folders[0]);
            Assert.Matches(@"^  \* Centre Information \|.*Retailer handbook \|.*Trading guidelines \|.*Centre website", folders[1]);

            app.Tap("Centre safety portal");
            // Browser.Opened records the URLs that were opened, so polling it confirms that the
            // link went to the browser and not to the viewer.
            Until(() => Browser.Opened.Contains("https://www.company.example/uk/safety/"));
            app.WaitFor("Retailer handbook");
            app.Tap("Retailer handbook");
            screen = app.WaitForPage("Document Viewer");
            Assert.Equal(app.Server.Store.Files["documents/centre-handbook.pdf"], Served(app, screen));
        }

        [Fact]
        public async Task News_PagesThroughNextTokenWithoutRepeats_AndCropsPostsOverFiftyWords()
        {
            await using var app = await SignedInAsync(AppSession.DailyUser, AppSession.DailyPassword);
            // Joins count copies of word with single spaces, giving a text of exactly count words.
            static string Words(int count, string word) => string.Join(" ", Enumerable.Repeat(word, count));
            lock (app.Server.Store.Sync)
            {
                var news = app.Server.Store.News;
                // Picks the first centre other than SPRINGBOARD and replaces all of its news with
                // twelve posts dated one to twelve days back, so post 1 is the newest. Post 1 has
                // exactly 50 words and post 2 has 51; posts 3 to 12 are short and numbered.
                var centre = news.First(n => n.CentreGuid != "SPRINGBOARD").CentreGuid;
                news.RemoveAll(n => n.CentreGuid == centre);
                for (int i = 1; i <= 12; i++)
                    news.Add(new NewsItem { CentreGuid = centre, PostDate = DateTime.UtcNow.Date.AddDays(-i), Text = i == 1 ? Words(50, "fifty") : i == 2 ? Words(51, "long") : "Post " + i + "." });
            }
            app.Tap("Centre News");
            var screen = app.WaitFor("Post 5.");
            // Fifty words are shown whole and followed by a line break, while 51 words are cut to
            // the first 50 plus an ellipsis. The split count confirms that only one READ MORE
            // appears on the page.
            Assert.Contains(Words(50, "fifty") + "\n", screen.Replace("\r", ""));
            Assert.Contains(Words(50, "long") + "... | READ MORE", screen);
            Assert.Equal(1, screen.Split("READ MORE").Length - 1);

            // Pages hold five posts: the first ends at post 5, the second at post 10 and the third
            // at post 12.
            app.Tap("Load More Posts");
            app.WaitFor("Post 10.");
            app.Tap("Load More Posts");
            screen = app.WaitFor("Post 12.");
            Assert.Equal(12, Items(screen));
            // Range(3, 10) covers posts 3 to 12, and each must appear on exactly one row, so
            // following the next token neither repeats nor drops a post.
            Assert.All(Enumerable.Range(3, 10), i => Assert.Single(screen.Split('\n'), l => l.Contains("| Post " + i + ".")));
            Assert.DoesNotContain("Load More Posts", screen);
        }
    }
}

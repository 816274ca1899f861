/*
 * Drives the signed-in app through the events pages against the in-process test server, comparing
 * the rendered screen text with what the server's store holds. Two helpers work on the store
 * directly under its Sync lock: Response reads back one stored response, and Thumb seeds interest
 * so the Interested tab has rows. The tests sign in with SignedInAsync, count list rows with Items
 * and use MonthlyUser, all from InfoJobTests through the static using. Store changes made mid-test
 * only reach the app after a pull to refresh or a new query.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.Host;
using Cydarex.Server;
using Cydarex.Stubs;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Cydarex.Tests.InfoJobTests;

namespace Cydarex.Tests
{
    /// <summary>The events list with its three tabs, and an event's detail with interest, stars and comment.</summary>
    public class EventJobTests
    {
        /// <summary>
        /// Finds the user's Sub by email, then returns the first response matching that user, event
        /// and type, or null when there is none yet, which lets polling callers use ?. while a save
        /// is still in flight.
        /// </summary>
        static EventResponse Response(AppSession app, string email, string eventId, string type)
        {
            lock (app.Server.Store.Sync)
            {
                // First throws when no user has that email, so a mistyped address fails loudly
                // instead of returning null.
                var sub = app.Server.Store.Users.First(u => u.Email == email).Sub;
                return app.Server.Store.EventResponses.FirstOrDefault(r => r.User == sub && r.EventId == eventId && r.EventType == type);
            }
        }

        /// <summary>
        /// Adds one "Thumb" response with value "true" per event id, stamped with the current time;
        /// nothing removes earlier entries, so repeated ids would add duplicates.
        /// </summary>
        static void Thumb(AppSession app, string email, params string[] eventIds)
        {
            lock (app.Server.Store.Sync)
            {
                var sub = app.Server.Store.Users.First(u => u.Email == email).Sub;
                foreach (var id in eventIds)
                    app.Server.Store.EventResponses.Add(new EventResponse { EventId = id, User = sub, EventType = "Thumb", Response = "true", Timestamp = DateTime.UtcNow });
            }
        }

        [Fact]
        public async Task Events_TabsListUpcomingPastAndInterested_WithRefreshAndLoadMore_AndOpenAnEvent()
        {
            await using var app = await SignedInAsync();
            app.Tap("Events");
            var screen = app.WaitFor("Load More Upcoming Events");
            // The first page of Upcoming shows four rows; after Load More five show and the button
            // is gone.
            Assert.Equal(4, Items(screen));
            // Pins the row format: the title, then a start and end date each written as a word and
            // two digits, then a bracketed pair of words.
            Assert.Matches(@"Summer Fair \| \w+ \d\d - \w+ \d\d \(\w+ - \w+\)", screen);
            app.Tap("Load More Upcoming Events");
            screen = app.WaitFor("Extended opening hours");
            Assert.Equal(5, Items(screen));
            Assert.DoesNotContain("Load More Upcoming Events", screen);

            app.Tap("Past Events");
            screen = app.WaitFor("Centre closed for maintenance");
            // Rows are the lines starting with "  * ", and the second " | " field is the title, so
            // this checks order as well as membership.
            Assert.Equal(new[] { "Spring Fashion Week", "Centre closed for maintenance" }, screen.Split('\n').Where(l => l.StartsWith("  * ")).Select(l => l.Split(" | ")[1]));

            app.Tap("Interested");
            app.WaitFor("No Interested Events");
            // Interested starts empty; one Thumb written straight to the store and a pull to
            // refresh make that event the only row.
            Thumb(app, MonthlyUser, "evt-late-night");
            TextScreen.Refresh();
            screen = app.WaitFor("Late Night Shopping");
            Assert.Equal(1, Items(screen));

            app.Tap("Late Night Shopping");
            app.WaitFor("The centre stays open until 9pm with live music in the main square.");
        }

        [Fact]
        public async Task EventDetail_ShowsImageAndEarlierResponses_TogglesInterest_SavesStarsAndComment_AndOnlyPromotionsTakeThem()
        {
            await using var app = await SignedInAsync(AppSession.DailyUser, AppSession.DailyPassword);
            // Done under Sync like every other store access here, since the running server reads
            // the same lists.
            lock (app.Server.Store.Sync)
                app.Server.Store.Events.Single(e => e.EventId == "evt-summer-fair").Image = null; // its earlier interest loads all the same
            app.Tap("Events");
            app.WaitFor("Load More Upcoming Events");
            app.Tap("Past Events");
            app.WaitFor("Spring Fashion Week");
            app.Tap("Spring Fashion Week");
            // The comment editor holding the earlier text shows the user's saved responses loaded;
            // the star block expects four filled and one empty star, with \r removed so line
            // endings don't matter.
            var screen = app.WaitFor("[EditorControl \"Comment\": Busy week, great footfall on the Saturday.]");
            Assert.Contains("[image stream]", screen);
            Assert.Contains("> ★\n> ★\n> ★\n> ★\n> ☆", screen.Replace("\r", ""));
            AndroidHost.Back();

            app.Tap("Upcoming");
            app.WaitFor("Summer Fair");
            app.Tap("Summer Fair");
            // Waits until the busy marker is gone as well, so the tap lands after the event and
            // its earlier responses have loaded.
            app.WaitUntil(() => app.Screen is var s && s.Contains("I'm Interested") && !s.Contains("[busy]"), "the event loaded");
            // The user already had interest in this event, so the tap toggles it off: the toast
            // reports removal and the stored Thumb becomes "false" rather than being deleted.
            app.Tap("I'm Interested");
            Until(() => StandInConsole.Lines.Contains("Toast: Successfully removed this to interested events."));
            Assert.Equal("false", Response(app, AppSession.DailyUser, "evt-summer-fair", "Thumb").Response);

            app.Tap("star 4");
            // Polled because the Stars response is saved asynchronously; tapping "star 4" stores
            // the string "4".
            Until(() => Response(app, AppSession.DailyUser, "evt-summer-fair", "Stars")?.Response == "4");
            app.Type("Comment", "Lovely fair");
            app.Tap("Submit Comment");
            Until(() => StandInConsole.Lines.Contains("Toast: Successfully added your response to this event."));
            Assert.Equal("Lovely fair", Response(app, AppSession.DailyUser, "evt-summer-fair", "Comment").Response);
            app.Type("Comment", "Second thoughts");
            // Cancel drops the unsaved edit and puts back the last submitted comment.
            app.Tap("Cancel");
            app.WaitFor("[EditorControl \"Comment\": Lovely fair]");

            AndroidHost.Back();
            app.Tap("Interested");
            // Interested is empty again because the only interest was just removed.
            app.WaitFor("No Interested Events");
            app.Tap("Upcoming");
            app.WaitFor("School holidays");
            app.Tap("School holidays");
            screen = app.WaitFor("Local schools break up for two weeks.");
            // School holidays shows neither the interest button nor the rating section, unlike the
            // fair opened above.
            Assert.DoesNotContain("I'm Interested", screen);
            Assert.DoesNotContain("Rate this event", screen);
        }

        [Fact]
        public async Task EventTabs_QueryTheirOwnDateWindows_AndLoadMoreContinuesTheSameQuery()
        {
            await using var app = await SignedInAsync();
            lock (app.Server.Store.Sync)
            {
                var events = app.Server.Store.Events;
                // Each added event lasts one day and ends endedDaysAgo days before now; a negative
                // value moves it into the future, so -8 starts seven days ahead and ends eight
                // days ahead.
                void Add(string id, double endedDaysAgo) => events.Add(new EventItem
                {
                    EventId = id, Title = id, Description = id, EventType = "EventPromotion", CentreGuid = events[0].CentreGuid,
                    StartDate = DateTime.UtcNow.AddDays(-endedDaysAgo - 1), EndDate = DateTime.UtcNow.AddDays(-endedDaysAgo)
                });
                Add("Ended hours ago", 0.5);
                Add("Ended two days ago", 2);
                Add("Ended a year ago", 365);
                Add("Ended nine years ago", 9 * 365);
                Add("Ended eleven years ago", 11 * 365);
                Add("Ended two months ago", 61);
                Add("Starts next week", -8);
            }
            // Thumbs six events, mixing seeded ones with added ones, so the Interested tab's
            // window is tested across past and future.
            Thumb(app, MonthlyUser, "evt-summer-fair", "evt-late-night", "evt-spring-fashion", "Ended two months ago", "Starts next week", "Ended hours ago");

            app.Tap("Events");
            app.WaitFor("Load More Upcoming Events");
            app.Tap("Load More Upcoming Events");
            var screen = app.WaitFor("Extended opening hours");
            // An event that ended half a day ago still counts as upcoming, while one that ended
            // two days ago does not.
            Assert.Contains("Ended hours ago", screen);
            Assert.DoesNotContain("Ended two days ago", screen);

            app.Tap("Past Events");
            app.WaitFor("Load More Past Events");
            app.Tap("Load More Past Events");
            screen = app.WaitFor("Ended nine years ago");
            // Past is ordered most recently ended first and, after Load More, reaches nine years
            // back but not eleven; the button then disappears.
            Assert.Equal(new[] { "Ended two days ago", "Spring Fashion Week", "Centre closed for maintenance", "Ended two months ago", "Ended a year ago", "Ended nine years ago" },
                screen.Split('\n').Where(l => l.StartsWith("  * ")).Select(l => l.Split(" | ")[1]));
            Assert.DoesNotContain("Load More Past Events", screen);

            app.Tap("Interested");
            app.WaitFor("Load More Interested Events");
            app.Tap("Load More Interested Events");
            screen = app.WaitFor("Summer Fair");
            // Five of the six thumbed events show after Load More; the one that ended two months
            // ago falls outside the Interested window.
            Assert.Equal(5, Items(screen));
            Assert.DoesNotContain("Ended two months ago", screen);
            Assert.DoesNotContain("Load More Interested Events", screen);
        }
    }
}

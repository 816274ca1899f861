/*
 * Drives the app end to end through an AppSession: signing in, tapping and typing on the text
 * screen, then asserting on the rendered screen text and on the in-process server's store and log.
 * Each job test seeds or adjusts the store under its Sync lock and signs in through SignIn, which
 * records a document consent first. It then works through the entry pages and reads results back
 * with Held (stored values) and Gaps (missing periods the server counts). SalesRuleTests checks
 * the tolerance, closed-day and full-week rules directly on field and day objects, for a
 * Monday-start en-GB retailer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Extensions;
using Cydarex.Host;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Server;
using Cydarex.Services;
using Cydarex.Stubs;
using Cydarex.ViewModels;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>The sales jobs, from the start through MainActivity, checked on the screen and the server.</summary>
    public class SalesJobTests
    {
        /// <summary>
        /// Retailer ids in the server store: Harbour takes daily entry, Northwind weekly and Lumen
        /// monthly, as the tests below use them.
        /// </summary>
        const int Harbour = 1001, Northwind = 1003, Lumen = 1004;

        [Fact]
        public async Task DailyEntry_FormattedWithToleranceClosedDaysAndCache_SubmitsEveryFilledField_AndTheHomeCountDrops()
        {
            await using var app = await AppSession.StartAsync();
            // With every happiness question inactive, submitting leads straight back to Home
            // instead of to a question.
            NoQuestion(app);
            var week = SignIn(app, AppSession.DailyUser, AppSession.DailyPassword, Harbour);
            // At the start all seven days of the last complete week are missing.
            app.WaitFor("7 days");
            app.Tap("Daily Sales");
            app.WaitFor("0 of 7 completed");
            // Digits are typed as minor units: 120000 shows as 1,200.00, and the server later
            // holds "1200.00".
            app.Type("Gross Sales", "120000");
            Assert.Contains("[EditorControl : 1,200.00]", app.WaitFor("1 of 7 completed"));
            app.Tap("Tu");
            // 9000000 becomes 90,000.00, far above the expected range. The day then needs a
            // reason, and picking "Bad weather" from the ellipsis menu completes it.
            app.Type("Gross Sales", "9000000");
            app.WaitFor("The amount is outside the expected range");
            app.Tap("EllipsisHorizontal");
            app.Tap("Bad weather");
            app.WaitFor("2 of 7 completed");
            app.Tap("W");
            app.Type("Gross Sales", "100000");
            // Switching Closed on clears and disables the gross amount. The day counts as complete
            // only once the comment is typed.
            app.Tap("Closed");
            Assert.Contains("[EditorControl (disabled) : ]", app.WaitFor("[Switch : on]"));
            app.Type("Comment", "Flooded");
            app.WaitFor("3 of 7 completed");

            // Leaving the page keeps the three entered days, so Home shows 4 missing and reopening
            // shows 3 of 7 completed.
            AndroidHost.Back();
            app.WaitFor("4 days");
            app.Tap("Daily Sales");
            app.WaitFor("3 of 7 completed");
            // Submit stays disabled while any day is unfilled; this is checked before each of the
            // last four days is filled.
            foreach (var day in new[] { "Th", "F", "Sa", "Su" })
            {
                Assert.Contains("[Button (disabled): Submit]", app.Screen);
                app.Tap(day);
                app.Type("Gross Sales", "150000");
            }
            app.Tap("Submit");
            // The missing-day count is recomputed from the server on every poll, so the wait ends
            // only when Home shows the server's new gap count.
            WaitUntil(() => app.Screen.Contains("== Home ==") && !app.Screen.Contains("7 days") && app.Screen.Contains($"{Gaps(app, Harbour)} days"));
            // Audit types as read here: 1 is gross sales, 5 the comment and 6 the closed flag. The
            // closed Wednesday holds no gross amount.
            Assert.Equal("1200.00", Held(app, Harbour, 1, week.Start));
            Assert.Equal("Bad weather", Held(app, Harbour, 5, week.Start.AddDays(1)));
            Assert.Equal("true", Held(app, Harbour, 6, week.Start.AddDays(2)));
            Assert.Null(Held(app, Harbour, 1, week.Start.AddDays(2)));
            // gross sales (none on the closed day) and Closed on each day, and the two comments
            Assert.Equal(15, app.Server.Log.Count(l => l.StartsWith("Sales:")));
        }

        [Fact]
        public async Task HappinessQuestion_AfterSubmission_SavesTheAnswer_AndThanksOpensTheMissingSalesCalendar()
        {
            await using var app = await AppSession.StartAsync();
            // Seeds gross sales of 1500 for the first six days of the week, so only the seventh is
            // missing.
            var week = Periods.LastComplete(Retailer(app, Harbour), DateTime.Today);
            for (int day = 0; day < 6; day++)
                lock (app.Server.Store.Sync)
                    app.Server.Store.Sales[(Harbour, 1, week.Start.AddDays(day))] = "1500";
            SignIn(app, AppSession.DailyUser, AppSession.DailyPassword, Harbour);
            app.WaitFor($"{Gaps(app, Harbour)} days");
            app.Tap("Daily Sales");
            app.WaitFor("6 of 7 completed");
            app.Tap("Su");
            app.Type("Gross Sales", "150000");
            app.Tap("Submit");

            // Questions stay active in this test, so the happiness question follows Submit. Answer
            // ends on the Thanks page's link to the missing-data calendar.
            Answer(app, "Happy");
            // Single fails unless exactly one response was stored.
            lock (app.Server.Store.Sync)
                Assert.Equal("Happy", app.Server.Store.HappinessResponses.Single().Value);
            app.WaitFor("Please fill in missing data for the dates shown below in red.");
        }

        [Fact]
        public async Task MissingSalesCalendar_WeeksFromTheFirstDayOfWeek_MissingDaysOpenForEntry_CompleteOnesReadOnly()
        {
            await using var app = await AppSession.StartAsync();
            SignIn(app, AppSession.DailyUser, AppSession.DailyPassword, Harbour);
            app.WaitFor($"{Gaps(app, Harbour)} days");
            app.Tap("Sales History");
            // The calendar header lists the weekday abbreviations from Monday, one per line.
            app.WaitFor("\nM\nTu\nW\nTh\nF\nSa\nSu\n");
            // The view model is read on the UI thread. Each week is flattened to its seven slots,
            // with null for days outside the month.
            var weeks = UiThread.Invoke(() => Calendar().MissingDataMonthList.SelectMany(m => m.MissingDataCalendarWeeks).Select(Days).ToList());
            // Slot i must hold a day whose DayOfWeek is (i + 1) % 7: slot 0 is Monday (1) and slot
            // 6 gives 7 % 7 = 0, Sunday. Null slots are padding.
            Assert.All(weeks, w => Assert.All(w, (d, i) => Assert.True(d == null || d.EntryDate.Value.DayOfWeek == (DayOfWeek)((i + 1) % 7))));
            // Missing days across all shown months must match the server's gap count.
            Assert.Equal(Gaps(app, Harbour), weeks.SelectMany(w => w).Count(d => d?.IsMissing == true));

            // A missing day opens for entry, with Submit disabled until filled and no Edit button.
            app.Tap(Shown().First(d => d.IsMissing).DayNumber.ToString());
            Assert.DoesNotContain("[Button: Edit]", app.WaitFor("[Button (disabled): Submit]"));
            AndroidHost.Back();
            app.WaitFor("\nSu\n");
            // A complete day opens read-only, with the editor disabled and an Edit button.
            app.Tap(Shown().First(d => !d.IsMissing).DayNumber.ToString());
            Assert.Contains("[EditorControl (disabled) : ", app.WaitFor("[Button: Edit]"));
        }

        [Fact]
        public async Task AmendingADay_SubmitsChangedValues_AndTheCalendarAndHomeReload()
        {
            await using var app = await AppSession.StartAsync();
            SignIn(app, AppSession.DailyUser, AppSession.DailyPassword, Harbour);
            var missingDays = Gaps(app, Harbour);
            app.WaitFor($"{missingDays} days");
            app.Tap("Sales History");
            app.WaitFor("\nSu\n");
            var complete = Shown().First(d => !d.IsMissing);
            // The current month object is kept so a reload can be detected later as a different
            // object.
            var month = UiThread.Invoke(() => Calendar().SelectedMonthData);
            app.Tap(complete.DayNumber.ToString());
            app.WaitFor("[Button: Edit]");
            app.Tap("Edit");
            app.WaitFor("[Button (disabled): Submit]");
            // 160000 becomes 1,600.00. Changing a stored amount needs a reason, so Submit stays
            // disabled until the comment is typed.
            app.Type("Gross Sales", "160000");
            Assert.Contains("[Button (disabled): Submit]", app.WaitFor("saying why the sales amount was changed"));
            app.Type("Comment", "Recounted the till");
            app.Tap("Submit");
            // Waits until the server holds the new amount, the calendar is shown again and its
            // month data differs from the one captured before the edit.
            WaitUntil(() => Held(app, Harbour, 1, complete.EntryDate.Value) == "1600.00" && app.Screen.Contains("\nSu\n")
                && UiThread.Invoke(() => Calendar()?.SelectedMonthData) is { } reloaded && reloaded != month); // the calendar has reloaded

            // After the reload, a missing day is filled. The same date must then show as no longer
            // missing, and Home's count drops by one.
            var missing = Shown().First(d => d.IsMissing);
            app.Tap(missing.DayNumber.ToString());
            app.WaitFor("[Button (disabled): Submit]");
            app.Type("Gross Sales", "150000");
            app.Tap("Submit");
            WaitUntil(() => Shown().Any(d => d.EntryDate == missing.EntryDate && !d.IsMissing));
            AndroidHost.Back();
            app.WaitFor($"{missingDays - 1} days");
        }

        [Fact]
        public async Task WeeklyTurnover_MenuEntryQuestionThanksAndHistory()
        {
            await using var app = await AppSession.StartAsync();
            var week = SignIn(app, "chloe.davies@northwind.test", "Northwind1!", Northwind);
            app.Restart();
            app.WaitFor($"{Gaps(app, Northwind)} weeks");
            app.Tap("Enter Last Week's Sales Data");
            // Invariant long date, e.g. 6 January 2020 reads "Monday 6 January 2020".
            app.WaitFor("Week commencing " + week.Start.ToString("dddd d MMMM yyyy", CultureInfo.InvariantCulture));
            app.Type("Net Sales", "800000");
            app.Tap("Submit");
            Answer(app, "Neutral");
            // Weekly entry stores net sales as audit type 2: 800000 is held as "8000.00", and it
            // is the only Sales line in the log.
            Assert.Equal("8000.00", Held(app, Northwind, 2, week.Start));
            Assert.Single(app.Server.Log, l => l.StartsWith("Sales:"));

            // Fills the next missing week with 9,000.00, then opens the 8,000.00 week just
            // entered, read-only.
            History(app, "Net Sales", "900000", "9,000.00", "8,000.00");
            app.WaitFor($"{Gaps(app, Northwind) - 1} weeks");
            // Once the last period is entered, the sales entry menu icon is disabled.
            Assert.Contains("[ImageButton (disabled): sales_entry_menu_icon]", app.Screen);
        }

        [Fact]
        public async Task MonthlyTurnover_MenuEntryWithoutQuestionAndHistory()
        {
            await using var app = await AppSession.StartAsync();
            NoQuestion(app);
            var month = SignIn(app, "david.evans@lumen.test", "Lumen123!", Lumen);
            app.Restart();
            app.WaitFor($"{Gaps(app, Lumen)} months");
            app.Tap("Enter Last Month's Sales Data");
            // The month heading is upper case, e.g. "JANUARY 2024".
            app.WaitFor("Please enter your sales for " + month.Start.ToString("MMMM yyyy", CultureInfo.InvariantCulture).ToUpperInvariant());
            app.Type("Gross Sales", "4000000");
            app.Tap("Submit");
            // Without a question, Submit returns to the menu, whose entry icon is now disabled.
            app.WaitFor("[ImageButton (disabled): sales_entry_menu_icon]");
            Assert.Equal("40000.00", Held(app, Lumen, 1, month.Start));

            app.Tap("Amend Historical Sales");
            History(app, "Gross Sales", "4100000", "41,000.00", "40,000.00");
            app.WaitFor($"{Gaps(app, Lumen) - 1} month");
        }

        /// <summary>Signs in (the centre's document consented to beforehand: consent is another job); returns the last period.</summary>
        static (DateTime Start, DateTime End) SignIn(AppSession app, string email, string password, int retailerId)
        {
            // The consent is added under the store lock before signing in.
            lock (app.Server.Store.Sync)
                app.Server.Store.Consents.Add((app.Server.Store.UserByEmail(email).Sub, "documents/fire-safety-procedures.pdf"));
            app.SignIn(email, password);
            app.WaitForPage("Home");
            // The period comes from the retailer's settings and today's date, so the dates checked
            // move with the day the tests run.
            return Periods.LastComplete(Retailer(app, retailerId), DateTime.Today);
        }

        static void NoQuestion(AppSession app)
        {
            // Deactivates every happiness question in the store.
            lock (app.Server.Store.Sync)
                app.Server.Store.HappinessQuestions.ForEach(q => q.Active = false);
        }

        /// <summary>Answers the happiness question, then takes the Thanks page's way to the missing data.</summary>
        static void Answer(AppSession app, string option)
        {
            app.WaitFor("How happy are you with trading at the centre this month?");
            app.Tap(option);
            // Submit shows as enabled only after an option is chosen.
            app.WaitFor("[Button: Submit]");
            app.Tap("Submit");
            app.WaitFor("Yes, take me to the missing data");
            app.Tap("Yes, take me to the missing data");
        }

        /// <summary>On a turnover history page: fills the first missing period, opens a complete one read-only, back to the menu.</summary>
        static void History(AppSession app, string field, string typed, string shown, string complete)
        {
            // Waits for a "Missing" row in the history list and opens it.
            app.WaitFor("> Missing\n");
            app.Tap("Missing");
            app.WaitFor("[Button (disabled): Submit]");
            app.Type(field, typed);
            app.Tap("Submit");
            // The list must show the newly entered amount. Tapping the earlier amount then opens
            // that period read-only.
            app.WaitFor("> " + shown);
            app.Tap(complete);
            app.WaitFor("[Button: Edit]");
            // The first Back leaves the read-only period and the second leaves the history page.
            AndroidHost.Back();
            AndroidHost.Back();
        }

        static Retailer Retailer(AppSession app, int id)
        {
            // Single throws if the id is absent or appears twice.
            lock (app.Server.Store.Sync)
                return app.Server.Store.Retailers.Single(r => r.RetailerID == id);
        }

        /// <summary>
        /// Number of missing periods the server records for the retailer.
        /// </summary>
        static int Gaps(AppSession app, int retailerId) => Retailer(app, retailerId).History.Gaps.Length;

        /// <summary>
        /// Returns null when nothing is held. day.Date drops the time, so keys match whole days.
        /// </summary>
        static string Held(AppSession app, int retailerId, int auditType, DateTime day)
        {
            lock (app.Server.Store.Sync)
                return app.Server.Store.Sales.GetValueOrDefault((retailerId, auditType, day.Date));
        }

        /// <summary>
        /// Null when the current page is not the missing-sales calendar.
        /// </summary>
        static DailyMissingSalesPageViewModel Calendar() => TextScreen.CurrentPage.BindingContext as DailyMissingSalesPageViewModel;

        /// <summary>
        /// Keeps null slots so each position stays aligned with its weekday.
        /// </summary>
        static List<MissingDataItemDayInfo> Days(MissingDataCalendarWeekModel w) =>
            new() { w.FirstDayInfo, w.SecondDayInfo, w.ThirdDayInfo, w.FourthDayInfo, w.FifthDayInfo, w.SixthDayInfo, w.SeventhDayInfo };

        /// <summary>The days of the month the calendar shows.</summary>
        static List<MissingDataItemDayInfo> Shown() => UiThread.Invoke(() =>
            Calendar()?.SelectedMonthData?.MissingDataCalendarWeeks.SelectMany(Days).Where(d => d != null).ToList() ?? new());

        /// <summary>
        /// Polls every 100 ms for up to 30 seconds. The condition is checked before the deadline,
        /// so a condition that is already met passes at once.
        /// </summary>
        static void WaitUntil(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "not reached in time");
                System.Threading.Thread.Sleep(100);
            }
        }
    }

    /// <summary>The rules beneath: tolerance, closed days and the seven-day week.</summary>
    public class SalesRuleTests
    {
        /// <summary>
        /// The static constructor runs before the first test of this class and sets the shared
        /// App.RetailerInfo to an en-GB culture with Monday as the first day of the week.
        /// </summary>
        static SalesRuleTests() =>
            App.RetailerInfo = new DailySalesRetailerEntity { CultureInfo = new CultureInfo("en-GB"), FirstDayOfWeek = DayOfWeek.Monday };

        /// <summary>
        /// Every field gets an expected range of 750 to 2250 and the same sales period start.
        /// </summary>
        static EntryInputItemData Field(EntryTypes type, string value, string dataType = "decimal") =>
            new() { Type = (int)type, DataType = dataType, Value = value, LowerToleranceValue = 750, UpperToleranceValue = 2250, StartSalesPeriodDate = new DateTime(2020, 1, 6) };

        static DayEntryEntity Day(string gross, bool closed = false, string comment = "")
        {
            var fields = new List<EntryInputItemData> { Field(EntryTypes.GrossSales, gross), Field(EntryTypes.Comment, comment, "varchar"), Field(EntryTypes.Closed, closed ? "true" : "false", "bit") };
            // Each field is marked closed or open, then validated, so its validation state matches
            // the day before any status is read.
            fields.ForEach(f => { f.IsClosed = closed; new DataValidator().ValidateEntry(f); });
            return new DayEntryEntity { EntryInputItemDataList = fields };
        }

        [Fact]
        public void Tolerance_AnAmountOutsideTheExpectedRangeAsksForAReasonInTheComment()
        {
            // The bounds are inclusive: 2,250.00 is inside, while 2,250.01 and 749.99 are outside.
            // An empty amount is never out of tolerance.
            Assert.False(Field(EntryTypes.GrossSales, "2,250.00").IsOutOfTolerance());
            Assert.True(Field(EntryTypes.GrossSales, "2,250.01").IsOutOfTolerance());
            Assert.True(Field(EntryTypes.GrossSales, "749.99").IsOutOfTolerance());
            Assert.False(Field(EntryTypes.GrossSales, "").IsOutOfTolerance());

            var comment = Field(EntryTypes.Comment, "", "varchar");
            // When the amount is out of tolerance and has changed, an empty comment gets
            // validation text and a non-empty one clears it.
            comment.HasChangedSaleAmount = true;
            new DataValidator().ValidateOnToleranceCheck(true, comment);
            Assert.NotEmpty(comment.ValidationText);
            comment.Value = "Bad weather";
            new DataValidator().ValidateOnToleranceCheck(true, comment);
            Assert.Empty(comment.ValidationText);

            // A comment containing markup characters such as "<b>" is rejected with the
            // special-character message.
            comment.Value = "Closed early <b>";
            new DataValidator().ValidateEntry(comment);
            Assert.Equal(ErrorMessageConstants.MessageSpecialCharacterNotAllowed, comment.ValidationText);
        }

        [Fact]
        public void ClosedDays_NeedOnlyAComment_AndAWeekIsCompleteWithAllSevenDays()
        {
            // A closed day with no comment has an issue and with a comment is complete. An open
            // day with no amount is EmptyAmount.
            Assert.Equal(DayIndicatorStatus.HasIssue, Day("", closed: true).GetDayEntryStatus(1));
            Assert.Equal(DayIndicatorStatus.Completed, Day("", closed: true, comment: "Flooded").GetDayEntryStatus(1));
            Assert.Equal(DayIndicatorStatus.EmptyAmount, Day("").GetDayEntryStatus(1));
            // When closed, the gross field cannot be edited, while the comment and the closed
            // switch remain editable.
            Assert.Equal(new[] { false, true, true }, Day("").EntryInputItemDataList.Select(f => f.IsEditableWhenClose()));

            // Six filled days plus one empty day count 6 and the week is incomplete. A closed day
            // with a comment completes it, but six days alone never do.
            var week = Enumerable.Range(0, 6).Select(_ => Day("1,200.00")).Append(Day("")).ToList();
            Assert.Equal(6, week.CompletedDaySaleEntriesCount());
            Assert.False(week.IsCompleteDailySalesEntryForTheWeek());
            week[6] = Day("", closed: true, comment: "Flooded");
            Assert.True(week.IsCompleteDailySalesEntryForTheWeek());
            Assert.False(week.Take(6).IsCompleteDailySalesEntryForTheWeek());
        }
    }
}

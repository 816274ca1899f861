// Part of the backend stand-in (stubs/Server): the in-memory store every answer is computed from, seeded from seed.json
// (dates relative to the day the server starts) and the files under files/. One lock (Sync) guards every read and change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cydarex.Server
{
    public class Centre
    {
        public string CentreGUID { get; set; }
        public string CentreName { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
    }

    public class SeedHistory
    {
        public Dictionary<string, decimal[]> Values { get; set; } = new();
        public int[] Gaps { get; set; } = Array.Empty<int>();
        public int[] Closed { get; set; } = Array.Empty<int>();
        public bool FillLastPeriod { get; set; }
    }

    public class Retailer
    {
        public int RetailerID { get; set; }
        public string RetailerGUID { get; set; }
        public string RetailerName { get; set; }
        public string CentreGUID { get; set; }
        public string SalesCollectionType { get; set; }
        public bool IsCurrentlyParticipating { get; set; }
        public string UiCulture { get; set; }
        public string WeekStart { get; set; }
        public int StartMonthsAgo { get; set; }
        public int[] AuditTypes { get; set; } = Array.Empty<int>();
        public decimal LowerTolerance { get; set; }
        public decimal UpperTolerance { get; set; }
        public SeedHistory History { get; set; }
        [JsonIgnore] public DateTime StartDate { get; set; }
        [JsonIgnore] public DayOfWeek FirstDay => Enum.TryParse<DayOfWeek>(WeekStart, out var d) ? d : DayOfWeek.Monday;
    }

    public class StaffCard
    {
        public string Verified { get; set; }
        public string Pending { get; set; }
        public string PendingImageGuid { get; set; }
    }

    public class User
    {
        public string Sub { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string PhoneNumber { get; set; }
        public string RetailerGUID { get; set; }
        public string Status { get; set; } = "CONFIRMED";
        public bool IsAdmin { get; set; }
        public bool IsManager { get; set; }
        public int[] Areas { get; set; } = Array.Empty<int>();
        public string[] Groups { get; set; } = Array.Empty<string>();
        public string[] Claims { get; set; } = Array.Empty<string>();
        public StaffCard StaffCard { get; set; } = new();
        [JsonIgnore] public string Name => (GivenName + " " + FamilyName).Trim();
    }

    public class NewsItem
    {
        public string CentreGuid { get; set; }
        public int DaysAgo { get; set; }
        public string Image { get; set; }
        public string Text { get; set; }
        [JsonIgnore] public DateTime PostDate { get; set; }
    }

    public class EventItem
    {
        public string EventId { get; set; }
        public string CentreGuid { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string EventType { get; set; }
        public int StartInDays { get; set; }
        public int Days { get; set; } = 1;
        public string Image { get; set; }
        [JsonIgnore] public DateTime StartDate { get; set; }
        [JsonIgnore] public DateTime EndDate { get; set; }
    }

    public class EventResponse
    {
        public string EventId { get; set; }
        public string User { get; set; }
        public string EventType { get; set; }
        public string Response { get; set; }
        public int DaysAgo { get; set; }
        [JsonIgnore] public DateTime Timestamp { get; set; }
    }

    public class Discount
    {
        public string DiscountId { get; set; }
        public string CentreGuid { get; set; }
        public string Category { get; set; }
        public string StoreName { get; set; }
        public string Headline { get; set; }
        public string Details { get; set; }
    }

    public class DocLink
    {
        public string Url { get; set; }
        public string Description { get; set; }
        public int DaysAgo { get; set; }
    }

    public class DocFile
    {
        public string S3Key { get; set; }
        public string Description { get; set; }
        public int DaysAgo { get; set; }
        public bool RequiresConsent { get; set; }
    }

    public class DocChild
    {
        public string Title { get; set; }
        public DocLink Link { get; set; }
        public DocFile Document { get; set; }
    }

    public class DocFolder
    {
        public string Name { get; set; }
        public List<DocChild> Children { get; set; } = new();
    }

    public class DocStructure
    {
        public string CentreGuid { get; set; }
        public string Title { get; set; }
        public List<DocFolder> Folders { get; set; } = new();
    }

    public class Report
    {
        public string RetailerGUID { get; set; }
        public int ReportType { get; set; }
        public int ReportFrequncy { get; set; }
        public int MonthsAgo { get; set; }
        public string ReportName { get; set; }
        public string Key { get; set; }
    }

    public class HappinessQuestion
    {
        public string CentreGuid { get; set; }
        public string Question { get; set; }
        public string Options { get; set; }
        public bool Active { get; set; }
    }

    public class ChatMember
    {
        public string Sub { get; set; }
        public bool IsAdmin { get; set; }
        public DateTime? LastDeliveryReceipt { get; set; }
        public DateTime? LastSeenReceipt { get; set; }
    }

    public class Chat
    {
        public string ChatId { get; set; }
        public string Title { get; set; }
        public string ChatType { get; set; } = "All";
        public string Creator { get; set; }
        public int DaysAgo { get; set; }
        public string[] Members { get; set; } = Array.Empty<string>();
        [JsonIgnore] public string CentreGuid { get; set; }
        [JsonIgnore] public string CreatorSub { get; set; }
        [JsonIgnore] public DateTime Created { get; set; }
        [JsonIgnore] public DateTime LastChange { get; set; }
        [JsonIgnore] public List<ChatMember> MemberList { get; set; } = new();
    }

    public class Message
    {
        public string ChatId { get; set; }
        public string From { get; set; }
        public int MinutesAgo { get; set; }
        public string Content { get; set; }
        public string MessageType { get; set; } = "Text";
        public List<string> Options { get; set; }
        public bool Seen { get; set; } = true;
        [JsonIgnore] public string MessageId { get; set; }
        [JsonIgnore] public string FromUserId { get; set; }
        [JsonIgnore] public bool FromAdmin { get; set; }
        [JsonIgnore] public DateTime Timestamp { get; set; }
        [JsonIgnore] public bool Sent { get; set; } = true;
        [JsonIgnore] public bool Delivered { get; set; } = true;
        [JsonIgnore] public bool Replied { get; set; }
        [JsonIgnore] public string Reply { get; set; }
        [JsonIgnore] public string CentreGuid { get; set; }
    }

    public class EmergencyAlert
    {
        public string CentreGuid { get; set; }
        public string Recipients { get; set; }
        public string Areas { get; set; }
        public List<int> CustomAreas { get; set; } = new();
        public string DynamicArn { get; set; }
    }

    public class Benchmarks
    {
        public double WoW { get; set; }
        public double YoY { get; set; }
        [JsonPropertyName("vs2019")] public double Vs2019 { get; set; }
    }

    public class Footfall
    {
        public string CentreGuid { get; set; }
        public int LastWeek { get; set; }
        public int WeekBefore { get; set; }
        public int SameWeekLastYear { get; set; }
        public int SameWeek2019 { get; set; }
        public Benchmarks Regional { get; set; } = new();
        public Benchmarks National { get; set; } = new();
    }

    public class Seed
    {
        public string UserPoolId { get; set; } = "eu-west-1_Cydarex";
        public List<Centre> Centres { get; set; } = new();
        public List<Retailer> Retailers { get; set; } = new();
        public List<User> Users { get; set; } = new();
        public List<NewsItem> News { get; set; } = new();
        public List<EventItem> Events { get; set; } = new();
        public List<EventResponse> EventResponses { get; set; } = new();
        public List<Discount> Discounts { get; set; } = new();
        public List<DocStructure> Documents { get; set; } = new();
        public List<Report> Reports { get; set; } = new();
        public List<HappinessQuestion> HappinessQuestions { get; set; } = new();
        public List<Chat> Chats { get; set; } = new();
        public List<Message> Messages { get; set; } = new();
        public List<EmergencyAlert> EmergencyAlerts { get; set; } = new();
        public List<Footfall> Footfall { get; set; } = new();
    }

    public class SnsEndpoint
    {
        public string Arn { get; set; }
        public string Application { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new();
    }

    public class SnsSubscription
    {
        public string Arn { get; set; }
        public string TopicArn { get; set; }
        public string Protocol { get; set; }
        public string Endpoint { get; set; }
    }

    public record PageVisit(string Email, string PageName, DateTime Time);

    public record RefreshGrant(string Sub, string ClientId);

    /// <summary>
    /// Everything the server knows. Seed rows keep their relative dates; absolute ones are worked out at load.
    /// </summary>
    public class Store
    {
        public readonly object Sync = new();
        private readonly List<string> _log = new();
        private bool _loading;

        public string UserPoolId { get; private set; }
        public string BaseUrl { get; set; } = "";
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

        public List<Centre> Centres { get; private set; }
        public List<Retailer> Retailers { get; private set; }
        public List<User> Users { get; private set; }
        public List<NewsItem> News { get; private set; }
        public List<EventItem> Events { get; private set; }
        public List<EventResponse> EventResponses { get; private set; }
        public List<Discount> Discounts { get; private set; }
        public List<DocStructure> Documents { get; private set; }
        public List<Report> Reports { get; private set; }
        public List<HappinessQuestion> HappinessQuestions { get; private set; }
        public List<Chat> Chats { get; private set; }
        public List<Message> Messages { get; private set; }
        public List<EmergencyAlert> EmergencyAlerts { get; private set; }
        public List<Footfall> Footfall { get; private set; }

        /// <summary>Sales audit values: (RetailerID, AuditTypeId, first day of the entry's period) → value.</summary>
        public Dictionary<(int Retailer, int AuditType, DateTime Key), string> Sales { get; } = new();
        public Dictionary<(string Sub, string Centre), string> HappinessResponses { get; } = new();
        public HashSet<(string Sub, string Key)> Consents { get; } = new();
        public Dictionary<string, byte[]> Files { get; } = new(StringComparer.OrdinalIgnoreCase);
        public List<PageVisit> PageVisits { get; } = new();
        public Dictionary<string, RefreshGrant> RefreshTokens { get; } = new();
        public Dictionary<string, (string Sub, string ClientId, DateTime Expires)> AuthSessions { get; } = new();
        public Dictionary<string, (string Code, DateTime Expires)> ResetCodes { get; } = new();
        public Dictionary<string, SnsEndpoint> SnsEndpoints { get; } = new();
        public Dictionary<string, SnsSubscription> SnsSubscriptions { get; } = new();
        public Hub Hub { get; } = new();

        public IReadOnlyList<string> Log { get { lock (_log) return _log.ToList(); } }

        /// <summary>Prints a line on the console and keeps it in Log.</summary>
        public void Print(string line)
        {
            if (_loading) return;
            lock (_log) _log.Add(line);
            Console.WriteLine(line);
        }

        public static Store Load(string seedPath)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), options);
            var store = new Store();
            store.Fill(seed, DateTime.Today, DateTime.UtcNow);

            var filesDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedPath)), "files");
            if (Directory.Exists(filesDir))
            {
                foreach (var file in Directory.GetFiles(filesDir, "*", SearchOption.AllDirectories))
                {
                    store.Files[Path.GetRelativePath(filesDir, file).Replace('\\', '/')] = File.ReadAllBytes(file);
                }
            }
            return store;
        }

        private void Fill(Seed seed, DateTime today, DateTime utcNow)
        {
            UserPoolId = seed.UserPoolId;
            Centres = seed.Centres;
            Retailers = seed.Retailers;
            Users = seed.Users;
            News = seed.News;
            Events = seed.Events;
            EventResponses = seed.EventResponses;
            Discounts = seed.Discounts;
            Documents = seed.Documents;
            Reports = seed.Reports;
            HappinessQuestions = seed.HappinessQuestions;
            Chats = seed.Chats;
            Messages = seed.Messages;
            EmergencyAlerts = seed.EmergencyAlerts;
            Footfall = seed.Footfall;

            foreach (var user in Users)
            {
                user.StaffCard ??= new StaffCard();
                if (user.StaffCard.Pending != null) user.StaffCard.PendingImageGuid ??= Guid.NewGuid().ToString();
            }
            foreach (var retailer in Retailers)
            {
                SeedSales(retailer, today);
            }
            foreach (var news in News) news.PostDate = utcNow.Date.AddDays(-news.DaysAgo).AddHours(9);
            foreach (var item in Events)
            {
                item.StartDate = DateTime.SpecifyKind(today.AddDays(item.StartInDays).AddHours(9), DateTimeKind.Utc);
                item.EndDate = item.StartDate.AddDays(Math.Max(1, item.Days) - 1).AddHours(12);
            }
            foreach (var response in EventResponses)
            {
                response.User = UserByEmail(response.User)?.Sub ?? response.User;
                response.Timestamp = utcNow.AddDays(-response.DaysAgo);
            }
            foreach (var chat in Chats)
            {
                chat.Created = utcNow.AddDays(-chat.DaysAgo);
                chat.LastChange = chat.Created;
                chat.CreatorSub = UserByEmail(chat.Creator)?.Sub;
                chat.CentreGuid = CentreOf(UserByEmail(chat.Creator))?.CentreGUID;
                chat.MemberList = chat.Members.Select(UserByEmail).Where(u => u != null)
                    .Select(u => new ChatMember { Sub = u.Sub, IsAdmin = u.IsAdmin }).ToList();
            }
            foreach (var message in Messages)
            {
                var chat = Chats.First(c => c.ChatId == message.ChatId);
                var from = UserByEmail(message.From);
                message.MessageId = Guid.NewGuid().ToString();
                message.FromUserId = from?.Sub ?? message.From;
                message.FromAdmin = from?.IsAdmin ?? false;
                message.Timestamp = utcNow.AddMinutes(-message.MinutesAgo);
                message.CentreGuid = chat.CentreGuid;
                message.Delivered = message.Delivered || message.Seen;
                if (message.Timestamp > chat.LastChange) chat.LastChange = message.Timestamp;
            }
            _loading = true;
            foreach (var user in Users.Where(u => u.StaffCard.Pending != null))
            {
                GraphQLApi.PostStaffCardApproval(this, user, user.StaffCard.PendingImageGuid);
            }
            _loading = false;
        }

        /// <summary>
        /// Fills the sales history: every period from the retailer's start to the one before the last complete period
        /// (that one too when FillLastPeriod), cycling the seed values, leaving the Gaps empty and marking the Closed ones.
        /// Gap and Closed numbers count periods back from the last complete one (1 = the period just before it).
        /// </summary>
        private void SeedSales(Retailer retailer, DateTime today)
        {
            var first = new DateTime(today.Year, today.Month, 1).AddMonths(-retailer.StartMonthsAgo);
            if (Periods.Kind(retailer) == PeriodKind.Week)
            {
                while (first.DayOfWeek != retailer.FirstDay) first = first.AddDays(1);
            }
            retailer.StartDate = first;

            var history = retailer.History;
            if (history == null || Periods.Kind(retailer) == PeriodKind.None) return;

            var last = Periods.LastComplete(retailer, today);
            var keys = Periods.EntryKeys(retailer, retailer.StartDate, last.End).ToList();
            var lastKeys = Periods.EntryKeys(retailer, last.Start, last.End).ToHashSet();
            var older = keys.Where(k => !lastKeys.Contains(k)).OrderByDescending(k => k).ToList();
            for (var i = 0; i < older.Count; i++)
            {
                var ago = i + 1;
                if (history.Gaps.Contains(ago)) continue;
                if (history.Closed.Contains(ago))
                {
                    Sales[(retailer.RetailerID, 6, older[i])] = "true";
                    continue;
                }
                PutSeedValues(retailer, older[i], ago);
            }
            if (history.FillLastPeriod)
            {
                var n = 0;
                foreach (var key in lastKeys.OrderBy(k => k)) PutSeedValues(retailer, key, ++n);
            }
        }

        private void PutSeedValues(Retailer retailer, DateTime key, int index)
        {
            foreach (var pair in retailer.History.Values)
            {
                var type = int.Parse(pair.Key);
                if (pair.Value.Length == 0 || !retailer.AuditTypes.Contains(type)) continue;
                var value = pair.Value[index % pair.Value.Length];
                Sales[(retailer.RetailerID, type, key)] = type == 4 ? ((int)value).ToString() : value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (retailer.AuditTypes.Contains(6)) Sales[(retailer.RetailerID, 6, key)] = "false";
        }

        public User UserByEmail(string email) =>
            Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

        public User UserBySub(string sub) => Users.FirstOrDefault(u => u.Sub == sub);

        public Retailer RetailerOf(User user) =>
            user == null ? null : Retailers.FirstOrDefault(r => string.Equals(r.RetailerGUID, user.RetailerGUID, StringComparison.OrdinalIgnoreCase));

        public Centre CentreOf(User user)
        {
            var retailer = RetailerOf(user);
            return retailer == null ? null : Centres.FirstOrDefault(c => string.Equals(c.CentreGUID, retailer.CentreGUID, StringComparison.OrdinalIgnoreCase));
        }

        public string FileUrl(string key) => BaseUrl + "/files/" + string.Join("/", key.Split('/').Select(Uri.EscapeDataString));

        // ---- changes the tests (or an admin) may make that the app cannot ----

        /// <summary>Approves (or rejects) a user's pending staff-card photo.</summary>
        public bool DecideStaffCard(string sub, bool approve)
        {
            lock (Sync)
            {
                var user = UserBySub(sub);
                if (user?.StaffCard.Pending == null) return false;
                if (approve) user.StaffCard.Verified = user.StaffCard.Pending;
                user.StaffCard.Pending = null;
                user.StaffCard.PendingImageGuid = null;
                Print($"Staff card of {user.Email} {(approve ? "approved" : "rejected")}");
                return true;
            }
        }

        /// <summary>Adds a user to a chat and tells them through subscribeToAddUserToChat.</summary>
        public bool AddUserToChat(string chatId, string sub)
        {
            lock (Sync)
            {
                var chat = Chats.FirstOrDefault(c => c.ChatId == chatId);
                var user = UserBySub(sub);
                if (chat == null || user == null || chat.MemberList.Any(m => m.Sub == sub)) return false;
                var member = new ChatMember { Sub = sub, IsAdmin = user.IsAdmin };
                chat.MemberList.Add(member);
                chat.LastChange = DateTime.UtcNow;
                Hub.Publish("subscribeToAddUserToChat", GraphQLApi.ChatRowOf(this, chat, member), new[] { sub });
                return true;
            }
        }
    }

    /// <summary>
    /// Pushes subscription events to the websocket connections of their recipients: each live subscription is an
    /// observer of one root field for one user (the user of its connection).
    /// </summary>
    public class Hub
    {
        private readonly List<(string Root, string Sub, IObserver<object> Observer)> _observers = new();

        public IObservable<object> Feed(string root, string sub) => new FeedObservable(this, root, sub);

        public void Publish(string root, object payload, IEnumerable<string> recipients)
        {
            var to = recipients.ToHashSet();
            List<IObserver<object>> targets;
            lock (_observers) targets = _observers.Where(o => o.Root == root && to.Contains(o.Sub)).Select(o => o.Observer).ToList();
            foreach (var observer in targets) observer.OnNext(payload);
        }

        public int Count(string root = null)
        {
            lock (_observers) return _observers.Count(o => root == null || o.Root == root);
        }

        private sealed class FeedObservable : IObservable<object>
        {
            private readonly Hub _hub;
            private readonly string _root;
            private readonly string _sub;

            public FeedObservable(Hub hub, string root, string sub)
            {
                _hub = hub;
                _root = root;
                _sub = sub;
            }

            public IDisposable Subscribe(IObserver<object> observer)
            {
                var entry = (_root, _sub, observer);
                lock (_hub._observers) _hub._observers.Add(entry);
                return new Unsubscriber(() => { lock (_hub._observers) _hub._observers.Remove(entry); });
            }
        }

        private sealed class Unsubscriber : IDisposable
        {
            private Action _action;
            public Unsubscriber(Action action) => _action = action;
            public void Dispose() { _action?.Invoke(); _action = null; }
        }
    }
}

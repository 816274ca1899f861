// Part of the backend stand-in (stubs/Server): the AppSync-style GraphQL API, executed by GraphQL.NET against a schema of
// exactly the fields, arguments and enums the app's GraphQLManager and GraphQLClientService select; names are kept as
// written (no camel-casing). Resolvers read and change the store as the calling user (the Authorization ID token);
// the mutations that AppSync would broadcast push the subscription events through the store's Hub.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Conversion;
using GraphQL.Execution;
using GraphQL.Transport;
using GraphQL.Types;
using GraphQL.Validation;
using GraphQLParser.AST;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Cydarex.Server
{
    // ---- the shapes the app selects ----
    public class ChatRow { public string ChatId { get; set; } public string UserId { get; set; } public string Email { get; set; } public string PhoneNumber { get; set; } public string Title { get; set; } public string UserName { get; set; } public bool IsAdmin { get; set; } public string LastChange { get; set; } public string Created { get; set; } public string CentreGuid { get; set; } public string ChatType { get; set; } public string RetailerName { get; set; } public string LastDeliveryReceipt { get; set; } public string LastSeenReceipt { get; set; } public string GroupId { get; set; } public bool? IsCreator { get; set; } }
    public class ChatPage { public string nextToken { get; set; } public int scannedCount { get; set; } public List<ChatRow> items { get; set; } }
    public class MessageRow { public string ChatId { get; set; } public string Timestamp { get; set; } public string FromUserId { get; set; } public bool FromAdmin { get; set; } public string Content { get; set; } public string MessageType { get; set; } public bool Sent { get; set; } public bool Delivered { get; set; } public bool Seen { get; set; } public string MessageId { get; set; } public List<string> ChatUserIds { get; set; } public string CentreGuid { get; set; } public List<string> Options { get; set; } public bool Replied { get; set; } public string Reply { get; set; } }
    public class MessagePage { public string nextToken { get; set; } public int scannedCount { get; set; } public List<MessageRow> items { get; set; } }
    public class SearchItem { public string MessageId { get; set; } public string Content { get; set; } public string ChatId { get; set; } public string TimeStamp { get; set; } public string ChatType { get; set; } public string MessageType { get; set; } public string Title { get; set; } public string Highlight { get; set; } }
    public class SearchResult { public List<SearchItem> Items { get; set; } public List<string> Suggestions { get; set; } }
    public class EventRow { public string CentreGuid { get; set; } public string EventId { get; set; } public string Title { get; set; } public string Description { get; set; } public string StartDate { get; set; } public string EndDate { get; set; } public string EventType { get; set; } public string ImageS3Key { get; set; } }
    public class EventPage { public string nextToken { get; set; } public List<EventRow> items { get; set; } }
    public class EventResponseRow { public string EventId { get; set; } public string UserId { get; set; } public string EventType { get; set; } public string Response { get; set; } public string Timestamp { get; set; } public string PhoneNumber { get; set; } public string FirstName { get; set; } public string LastName { get; set; } public string Email { get; set; } public string RetailerName { get; set; } }
    public class DiscountRow { public string DiscountId { get; set; } public string Category { get; set; } public string Details { get; set; } public string Headline { get; set; } public string StoreName { get; set; } }
    public class DiscountPage { public List<DiscountRow> items { get; set; } public string nextToken { get; set; } }
    public class EmergencyAlertRow { public string Recipients { get; set; } public string Areas { get; set; } public List<int> CustomAreas { get; set; } public string DynamicArn { get; set; } }
    public class EmergencyAlertPage { public List<EmergencyAlertRow> items { get; set; } }
    public class NewsRow { public string CentreGuid { get; set; } public string ImgUrl { get; set; } public string PostDate { get; set; } public string Text { get; set; } }
    public class NewsPage { public string nextToken { get; set; } public List<NewsRow> items { get; set; } }
    public class FootfallRow { public string Country { get; set; } public string Region { get; set; } public string CurrentWeekLabel { get; set; } public string DayLabel { get; set; } public string WoWLabel { get; set; } public string YoYLabel { get; set; } public string vs2019Label { get; set; } public double? Site_WoW { get; set; } public double? Site_YoY { get; set; } public double? Site_vs2019 { get; set; } public double? RegionalBenchmark_WoW { get; set; } public double? RegionalBenchmark_YoY { get; set; } public double? RegionalBenchmark_vs2019 { get; set; } public double? NationalBenchmark_WoW { get; set; } public double? NationalBenchmark_YoY { get; set; } public double? NationalBenchmark_vs2019 { get; set; } public string LastUpdated { get; set; } public int? FootfallCount { get; set; } }
    public class ReportRow { public int ReportType { get; set; } public int ReportFrequncy { get; set; } public string CentreGuid { get; set; } public string RetailerGuid { get; set; } public int Year { get; set; } public int Period { get; set; } public string ReportName { get; set; } public string ResultUrl { get; set; } public string Key { get; set; } }
    public class HappinessRow { public string CentreGuid { get; set; } public string Question { get; set; } public string Options { get; set; } public string Response { get; set; } }
    public class StructureRow { public string PK { get; set; } public string SK { get; set; } public string Structure { get; set; } }
    public class ConsentRow { public string Key { get; set; } public string Title { get; set; } public string Description { get; set; } }
    public class UpdateChatRow { public string ChatId { get; set; } public string CentreGuid { get; set; } public List<string> UserId { get; set; } public string ChatName { get; set; } }
    public class DeleteChatRow { public string ChatId { get; set; } public string CentreGuid { get; set; } public List<string> UserId { get; set; } }
    public class ReceiptRow { public string ChatId { get; set; } public string MessageId { get; set; } public string FromUserId { get; set; } public string Status { get; set; } public string ReceiptTimestamp { get; set; } }

    /// <summary>The user a request runs as.</summary>
    public class GqlUser : Dictionary<string, object>
    {
        public GqlUser(User user) => User = user;
        public User User { get; }
    }

    public class MessageTypeEnum : EnumerationGraphType
    {
        public MessageTypeEnum()
        {
            Name = "MessageType";
            foreach (var v in new[] { "Text", "Image", "Video", "Attachment", "Question" }) Add(v, v);
        }
    }

    public class MessageStatusEnum : EnumerationGraphType
    {
        public MessageStatusEnum()
        {
            Name = "MessageStatus";
            foreach (var v in new[] { "Sent", "Delivered", "Seen", "Replied" }) Add(v, v);
        }
    }

    public class GraphQLApi
    {
        private const int NewsPageSize = 5, DiscountPageSize = 5, EventPageSize = 4, MessagePageSize = 10;
        private static readonly JsonSerializerOptions StructureJson = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly BackendServer _server;
        private readonly Store _store;
        private readonly Schema _schema = new();
        private readonly DocumentExecuter _executer = new(new GraphQLDocumentBuilder(), new DocumentValidator(),
            new DefaultExecutionStrategySelector(new[]
            {
                new ExecutionStrategyRegistration(new ParallelExecutionStrategy(), OperationType.Query),
                new ExecutionStrategyRegistration(new SerialExecutionStrategy(), OperationType.Mutation),
                new ExecutionStrategyRegistration(new SubscriptionExecutionStrategy(), OperationType.Subscription)
            }), Array.Empty<GraphQL.DI.IConfigureExecution>());

        public GraphQL.SystemTextJson.GraphQLSerializer Serializer { get; } = new(o => o.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);

        public GraphQLApi(BackendServer server)
        {
            _server = server;
            _store = server.Store;
            _schema.NameConverter = DefaultNameConverter.Instance;
            foreach (var t in new[] { typeof(ChatRow), typeof(ChatPage), typeof(MessageRow), typeof(MessagePage), typeof(SearchItem), typeof(SearchResult), typeof(EventRow), typeof(EventPage), typeof(EventResponseRow), typeof(DiscountRow), typeof(DiscountPage), typeof(EmergencyAlertRow), typeof(EmergencyAlertPage), typeof(NewsRow), typeof(NewsPage), typeof(FootfallRow), typeof(ReportRow), typeof(HappinessRow), typeof(StructureRow), typeof(ConsentRow), typeof(UpdateChatRow), typeof(DeleteChatRow), typeof(ReceiptRow) })
            {
                _schema.AutoRegister(t, AutoRegisteringMode.Output);
            }
            _schema.Query = BuildQuery();
            _schema.Mutation = BuildMutation();
            _schema.Subscription = BuildSubscription();
            _schema.Initialize();
        }

        public void Map(IEndpointRouteBuilder app)
        {
            app.MapPost("/graphql", async (HttpContext ctx) =>
            {
                var user = _server.Auth.UserFromIdToken(ctx);
                if (user == null)
                {
                    ctx.Response.StatusCode = 401;
                    // An unauthenticated call gets a 401 whose error holds only a message, while
                    // AppSync's own 401 answer also names an errorType of UnauthorizedException
                    // beside the message.
                    await ctx.Response.WriteAsJsonAsync(new { errors = new[] { new { message = "Unauthorized" } } });
                    return;
                }
                GraphQLRequest request;
                try { request = await Serializer.ReadAsync<GraphQLRequest>(ctx.Request.Body, ctx.RequestAborted); }
                catch (Exception e) when (e is JsonException or FormatException or InvalidOperationException) { request = null; }
                var result = request?.Query == null
                    ? new ExecutionResult { Errors = new ExecutionErrors { new ExecutionError("Invalid GraphQL request body.") } }
                    : await ExecuteAsync(request.Query, request.Variables, request.OperationName, user, ctx.RequestAborted);
                ctx.Response.ContentType = "application/json";
                await Serializer.WriteAsync(ctx.Response.Body, result, ctx.RequestAborted);
            });
        }

        public Task<ExecutionResult> ExecuteAsync(string query, Inputs variables, string operationName, User user, CancellationToken cancellation) =>
            _executer.ExecuteAsync(new ExecutionOptions
            {
                Schema = _schema,
                Query = query,
                Variables = variables,
                OperationName = operationName,
                UserContext = new GqlUser(user),
                CancellationToken = cancellation
            });

        private static User Caller(IResolveFieldContext ctx) => ((GqlUser)ctx.UserContext).User;

        private static string Arg(IResolveFieldContext ctx, string name) => ctx.GetArgument<string>(name);

        private static string Iso(DateTime utc) => DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToString("o", CultureInfo.InvariantCulture);

        private static string Token(int offset) => Convert.ToBase64String(Encoding.UTF8.GetBytes("offset:" + offset));

        private static int Offset(string token)
        {
            if (string.IsNullOrEmpty(token)) return 0;
            try
            {
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(token));
                if (text.StartsWith("offset:") && int.TryParse(text.Substring(7), out var n) && n >= 0) return n;
            }
            catch (FormatException) { }
            throw new ExecutionError("Invalid NextToken.");
        }

        private static (List<T> Items, string Next) Page<T>(List<T> all, string token, int size)
        {
            var offset = Offset(token);
            var items = all.Skip(offset).Take(size).ToList();
            return (items, offset + size < all.Count ? Token(offset + size) : null);
        }

        private T Locked<T>(Func<T> read)
        {
            lock (_store.Sync) return read();
        }

        // ---- queries ----

        private ObjectGraphType BuildQuery()
        {
            var q = new ObjectGraphType { Name = "Query" };

            q.Field<AutoRegisteringObjectGraphType<FootfallRow>>("getFootfallSummary").Argument<StringGraphType>("retailer_id")
                .Resolve(ctx => Locked(() => Footfall(Arg(ctx, "retailer_id"))));

            q.Field<ListGraphType<AutoRegisteringObjectGraphType<ReportRow>>>("getRetailerReports")
                .Resolve(ctx => Locked(() =>
                {
                    var retailer = _store.RetailerOf(Caller(ctx));
                    return _store.Reports.Where(r => string.Equals(r.RetailerGUID, retailer?.RetailerGUID, StringComparison.OrdinalIgnoreCase)).Select(r =>
                    {
                        var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-r.MonthsAgo);
                        return new ReportRow { ReportType = r.ReportType, ReportFrequncy = r.ReportFrequncy, CentreGuid = retailer.CentreGUID, RetailerGuid = retailer.RetailerGUID, Year = month.Year, Period = month.Month, ReportName = r.ReportName, ResultUrl = _store.FileUrl(r.Key), Key = r.Key };
                    }).ToList();
                }));

            q.Field<StringGraphType>("getPresignedUrl").Argument<StringGraphType>("key")
                .Resolve(ctx => Locked(() =>
                {
                    var key = Arg(ctx, "key")?.TrimStart('/');
                    if (string.IsNullOrEmpty(key) || !_store.Files.ContainsKey(key)) throw new ExecutionError("The specified key does not exist.");
                    return _store.FileUrl(key);
                }));

            q.Field<AutoRegisteringObjectGraphType<HappinessRow>>("getActiveHappinessQuestion").Argument<StringGraphType>("CentreGuid")
                .Resolve(ctx => Locked(() =>
                {
                    var user = Caller(ctx);
                    var centre = Arg(ctx, "CentreGuid") ?? _store.CentreOf(user)?.CentreGUID;
                    var question = _store.HappinessQuestions.FirstOrDefault(h => h.Active && string.Equals(h.CentreGuid, centre, StringComparison.OrdinalIgnoreCase));
                    return question == null ? null : HappinessRowOf(question, user);
                }));

            q.Field<AutoRegisteringObjectGraphType<StructureRow>>("getDocumentsAndLinksStructure").Argument<StringGraphType>("PK")
                .Resolve(ctx => Locked(() =>
                {
                    var centre = Arg(ctx, "PK") ?? _store.CentreOf(Caller(ctx))?.CentreGUID;
                    var structure = _store.Documents.FirstOrDefault(d => string.Equals(d.CentreGuid, centre, StringComparison.OrdinalIgnoreCase));
                    return structure == null ? null : new StructureRow { PK = structure.CentreGuid, SK = "STRUCTURE", Structure = StructureText(structure) };
                }));

            q.Field<AutoRegisteringObjectGraphType<NewsPage>>("getNews").Argument<StringGraphType>("CentreGuid").Argument<StringGraphType>("NextToken")
                .Resolve(ctx => Locked(() =>
                {
                    var centre = Arg(ctx, "CentreGuid") ?? _store.CentreOf(Caller(ctx))?.CentreGUID;
                    var all = _store.News.Where(n => string.Equals(n.CentreGuid, centre, StringComparison.OrdinalIgnoreCase)).OrderByDescending(n => n.PostDate)
                        .Select(n => new NewsRow { CentreGuid = n.CentreGuid, ImgUrl = n.Image == null ? null : _store.FileUrl(n.Image), PostDate = Iso(n.PostDate), Text = n.Text }).ToList();
                    var (items, next) = Page(all, Arg(ctx, "NextToken"), NewsPageSize);
                    return new NewsPage { items = items, nextToken = next };
                }));

            q.Field<AutoRegisteringObjectGraphType<ChatPage>>("getChats")
                .Resolve(ctx => Locked(() =>
                {
                    var user = Caller(ctx);
                    var rows = _store.Chats.Select(c => (Chat: c, Member: c.MemberList.FirstOrDefault(m => m.Sub == user.Sub))).Where(x => x.Member != null)
                        .OrderByDescending(x => x.Chat.LastChange).Select(x => ChatRowOf(_store, x.Chat, x.Member)).ToList();
                    return new ChatPage { items = rows, scannedCount = rows.Count };
                }));

            q.Field<AutoRegisteringObjectGraphType<ChatPage>>("getChatDetails").Argument<StringGraphType>("ChatId")
                .Resolve(ctx => Locked(() =>
                {
                    var chat = MemberChat(ctx);
                    var rows = chat.MemberList.Select(m => ChatRowOf(_store, chat, m)).ToList();
                    return new ChatPage { items = rows, scannedCount = rows.Count };
                }));

            q.Field<AutoRegisteringObjectGraphType<MessagePage>>("getEarlierMessages").Argument<StringGraphType>("ChatId").Argument<StringGraphType>("QueryTimestamp").Argument<StringGraphType>("NextToken")
                .Resolve(ctx => Locked(() => Messages(ctx, earlier: true)));

            q.Field<AutoRegisteringObjectGraphType<MessagePage>>("getLaterMessages").Argument<StringGraphType>("ChatId").Argument<StringGraphType>("QueryTimestamp").Argument<StringGraphType>("NextToken")
                .Resolve(ctx => Locked(() => Messages(ctx, earlier: false)));

            q.Field<AutoRegisteringObjectGraphType<SearchResult>>("getMessageSearchResult").Argument<StringGraphType>("SearchTerm")
                .Resolve(ctx => Locked(() => Search(Caller(ctx), Arg(ctx, "SearchTerm"))));

            q.Field<AutoRegisteringObjectGraphType<EventPage>>("getEvents").Argument<StringGraphType>("StartDate").Argument<StringGraphType>("EndDate").Argument<BooleanGraphType>("Decending").Argument<StringGraphType>("NextToken")
                .Resolve(ctx => Locked(() => Events(ctx, thumbedOnly: false)));

            q.Field<AutoRegisteringObjectGraphType<EventPage>>("getMyThumbedEvents").Argument<StringGraphType>("StartDate").Argument<StringGraphType>("EndDate").Argument<BooleanGraphType>("Decending").Argument<StringGraphType>("NextToken")
                .Resolve(ctx => Locked(() => Events(ctx, thumbedOnly: true)));

            q.Field<ListGraphType<AutoRegisteringObjectGraphType<EventResponseRow>>>("getMyResponses").Argument<StringGraphType>("EventId")
                .Resolve(ctx => Locked(() =>
                {
                    var user = Caller(ctx);
                    return _store.EventResponses.Where(r => r.EventId == Arg(ctx, "EventId") && r.User == user.Sub).Select(r => ResponseRowOf(r, user)).ToList();
                }));

            q.Field<AutoRegisteringObjectGraphType<DiscountPage>>("getDiscounts").Argument<StringGraphType>("NextToken")
                .Resolve(ctx => Locked(() =>
                {
                    var centre = _store.CentreOf(Caller(ctx))?.CentreGUID;
                    var all = _store.Discounts.Where(d => string.Equals(d.CentreGuid, centre, StringComparison.OrdinalIgnoreCase))
                        .Select(d => new DiscountRow { DiscountId = d.DiscountId, Category = d.Category, Details = d.Details, Headline = d.Headline, StoreName = d.StoreName }).ToList();
                    var (items, next) = Page(all, Arg(ctx, "NextToken"), DiscountPageSize);
                    return new DiscountPage { items = items, nextToken = next };
                }));

            q.Field<AutoRegisteringObjectGraphType<EmergencyAlertPage>>("getEmergencyAlerts")
                .Resolve(ctx => Locked(() =>
                {
                    var centre = _store.CentreOf(Caller(ctx))?.CentreGUID;
                    return new EmergencyAlertPage
                    {
                        items = _store.EmergencyAlerts.Where(a => string.Equals(a.CentreGuid, centre, StringComparison.OrdinalIgnoreCase))
                            .Select(a => new EmergencyAlertRow { Recipients = a.Recipients, Areas = a.Areas, CustomAreas = a.CustomAreas.ToList(), DynamicArn = a.DynamicArn }).ToList()
                    };
                }));

            q.Field<ListGraphType<AutoRegisteringObjectGraphType<ConsentRow>>>("getMyDocumentsRequiringConsent")
                .Resolve(ctx => Locked(() =>
                {
                    var user = Caller(ctx);
                    return DocumentsOf(user).Where(d => d.Child.Document.RequiresConsent && !_store.Consents.Contains((user.Sub, d.Child.Document.S3Key)))
                        .Select(d => new ConsentRow { Key = d.Child.Document.S3Key, Title = d.Child.Title, Description = d.Child.Document.Description }).ToList();
                }));

            return q;
        }

        private FootfallRow Footfall(string retailerGuid)
        {
            var retailer = _store.Retailers.FirstOrDefault(r => string.Equals(r.RetailerGUID, retailerGuid, StringComparison.OrdinalIgnoreCase));
            if (retailer == null) throw new ExecutionError("Retailer not found.");
            var centre = _store.Centres.First(c => string.Equals(c.CentreGUID, retailer.CentreGUID, StringComparison.OrdinalIgnoreCase));
            var f = _store.Footfall.FirstOrDefault(x => string.Equals(x.CentreGuid, centre.CentreGUID, StringComparison.OrdinalIgnoreCase));
            if (f == null) return null;
            static double? Change(int now, int then) => then == 0 ? null : Math.Round((double)now / then - 1, 4);
            var weekStart = Periods.WeekStartOf(DateTime.Today.AddDays(-7), DayOfWeek.Monday);
            return new FootfallRow
            {
                Country = centre.Country,
                Region = centre.Region,
                CurrentWeekLabel = "Week commencing " + weekStart.ToString("d MMMM yyyy", CultureInfo.InvariantCulture),
                DayLabel = weekStart.ToString("ddd d MMM", CultureInfo.InvariantCulture) + " - " + weekStart.AddDays(6).ToString("ddd d MMM", CultureInfo.InvariantCulture),
                WoWLabel = "Week on Week",
                YoYLabel = "Year on Year",
                vs2019Label = "vs 2019",
                Site_WoW = Change(f.LastWeek, f.WeekBefore),
                Site_YoY = Change(f.LastWeek, f.SameWeekLastYear),
                Site_vs2019 = Change(f.LastWeek, f.SameWeek2019),
                RegionalBenchmark_WoW = f.Regional.WoW,
                RegionalBenchmark_YoY = f.Regional.YoY,
                RegionalBenchmark_vs2019 = f.Regional.Vs2019,
                NationalBenchmark_WoW = f.National.WoW,
                NationalBenchmark_YoY = f.National.YoY,
                NationalBenchmark_vs2019 = f.National.Vs2019,
                LastUpdated = Iso(weekStart.AddDays(7).AddHours(6)),
                FootfallCount = f.LastWeek
            };
        }

        private HappinessRow HappinessRowOf(HappinessQuestion question, User user)
        {
            _store.HappinessResponses.TryGetValue((user.Sub, question.CentreGuid.ToLowerInvariant()), out var response);
            return new HappinessRow { CentreGuid = question.CentreGuid, Question = question.Question, Options = question.Options, Response = response };
        }

        /// <summary>The options of "[{Text=A}, {Text=B}]", read as QuestionPageViewModel reads them.</summary>
        private static List<string> OptionsOf(string options) =>
            string.IsNullOrEmpty(options) || options.Length < 2 ? new List<string>()
                : options.Substring(1, options.Length - 2).Split(',').Select(o => o.Replace("{", "").Replace("}", "").Trim().Replace("Text=", "")).ToList();

        private IEnumerable<(DocStructure Structure, DocChild Child)> DocumentsOf(User user)
        {
            var centre = _store.CentreOf(user)?.CentreGUID;
            return _store.Documents.Where(d => string.Equals(d.CentreGuid, centre, StringComparison.OrdinalIgnoreCase))
                .SelectMany(d => d.Folders.SelectMany(f => f.Children).Where(c => c.Document != null).Select(c => (d, c)));
        }

        /// <summary>The Structure string: the centre's folders, links and documents as the JSON DocumentsLinksPageViewModel parses (no backslashes).</summary>
        private static string StructureText(DocStructure structure)
        {
            var id = 1;
            static string Date(int daysAgo) => DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            var root = new
            {
                structure.Title,
                Id = id++,
                Nodes = structure.Folders.Select(f => new
                {
                    Id = id++,
                    Title = f.Name,
                    ClassName = "folder",
                    Expanded = false,
                    Folder = new { f.Name },
                    Children = f.Children.Select(c => new
                    {
                        Id = id++,
                        c.Title,
                        ClassName = c.Link != null ? "link" : "document",
                        Link = c.Link == null ? null : new { c.Link.Url, Name = c.Title, c.Link.Description, CreatedDate = Date(c.Link.DaysAgo) },
                        Document = c.Document == null ? null : new { c.Document.S3Key, Name = c.Title, c.Document.Description, CreatedDate = Date(c.Document.DaysAgo), FileName = c.Document.S3Key.Split('/').Last() }
                    }).ToList()
                }).ToList()
            };
            return JsonSerializer.Serialize(root, StructureJson);
        }

        public static ChatRow ChatRowOf(Store store, Chat chat, ChatMember member)
        {
            var user = store.UserBySub(member.Sub);
            return new ChatRow
            {
                ChatId = chat.ChatId,
                UserId = member.Sub,
                Email = user?.Email,
                PhoneNumber = user?.PhoneNumber,
                Title = chat.Title,
                UserName = user?.Name,
                IsAdmin = member.IsAdmin,
                LastChange = Iso(chat.LastChange),
                Created = Iso(chat.Created),
                CentreGuid = chat.CentreGuid,
                ChatType = chat.ChatType,
                RetailerName = store.RetailerOf(user)?.RetailerName,
                LastDeliveryReceipt = member.LastDeliveryReceipt.HasValue ? Iso(member.LastDeliveryReceipt.Value) : null,
                LastSeenReceipt = member.LastSeenReceipt.HasValue ? Iso(member.LastSeenReceipt.Value) : null,
                GroupId = chat.CentreGuid,
                IsCreator = member.Sub == chat.CreatorSub
            };
        }

        public static MessageRow MessageRowOf(Chat chat, Message m) => new()
        {
            ChatId = m.ChatId,
            Timestamp = Iso(m.Timestamp),
            FromUserId = m.FromUserId,
            FromAdmin = m.FromAdmin,
            Content = m.Content,
            MessageType = m.MessageType,
            Sent = m.Sent,
            Delivered = m.Delivered,
            Seen = m.Seen,
            MessageId = m.MessageId,
            ChatUserIds = chat.MemberList.Select(x => x.Sub).ToList(),
            CentreGuid = m.CentreGuid,
            Options = m.Options?.ToList(),
            Replied = m.Replied,
            Reply = m.Reply
        };

        private Chat MemberChat(IResolveFieldContext ctx)
        {
            var user = Caller(ctx);
            var chat = _store.Chats.FirstOrDefault(c => c.ChatId == Arg(ctx, "ChatId"));
            if (chat == null || chat.MemberList.All(m => m.Sub != user.Sub)) throw new ExecutionError("Chat not found or the user is not a member of it.");
            return chat;
        }

        private static DateTime ParseTime(string text, string name)
        {
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value)) return value.UtcDateTime;
            throw new ExecutionError($"Invalid {name}.");
        }

        /// <summary>
        /// Messages before (newest first) or after (oldest first) QueryTimestamp, a page at a time; the next token is the
        /// position of the last message returned, so the next page does not depend on the QueryTimestamp sent with it.
        /// </summary>
        private MessagePage Messages(IResolveFieldContext ctx, bool earlier)
        {
            var chat = MemberChat(ctx);
            var at = ParseTime(Arg(ctx, "QueryTimestamp"), "QueryTimestamp");
            var token = Arg(ctx, "NextToken");
            var ordered = _store.Messages.Where(m => m.ChatId == chat.ChatId).OrderBy(m => m.Timestamp).ThenBy(m => m.MessageId, StringComparer.Ordinal).ToList();
            if (earlier) ordered.Reverse();
            IEnumerable<Message> candidates;
            if (string.IsNullOrEmpty(token))
            {
                candidates = ordered.Where(m => earlier ? m.Timestamp <= at : m.Timestamp > at);
            }
            else
            {
                string cursor;
                try { cursor = Encoding.UTF8.GetString(Convert.FromBase64String(token)); }
                catch (FormatException) { throw new ExecutionError("Invalid NextToken."); }
                var index = ordered.FindIndex(m => m.MessageId == cursor);
                if (index < 0) throw new ExecutionError("Invalid NextToken.");
                candidates = ordered.Skip(index + 1);
            }
            var list = candidates.Take(MessagePageSize + 1).ToList();
            var items = list.Take(MessagePageSize).ToList();
            return new MessagePage
            {
                items = items.Select(m => MessageRowOf(chat, m)).ToList(),
                scannedCount = items.Count,
                nextToken = list.Count > MessagePageSize ? Convert.ToBase64String(Encoding.UTF8.GetBytes(items.Last().MessageId)) : null
            };
        }

        private SearchResult Search(User user, string term)
        {
            term = term?.Trim() ?? "";
            if (term.Length == 0) return new SearchResult { Items = new List<SearchItem>(), Suggestions = new List<string>() };
            var chats = _store.Chats.Where(c => c.MemberList.Any(m => m.Sub == user.Sub)).ToDictionary(c => c.ChatId);
            var texts = _store.Messages.Where(m => chats.ContainsKey(m.ChatId) && (m.MessageType == "Text" || m.MessageType == "Question") && m.Content != null).ToList();
            var items = texts.Where(m => m.Content.Contains(term, StringComparison.OrdinalIgnoreCase)).OrderByDescending(m => m.Timestamp).Select(m =>
            {
                var at = m.Content.IndexOf(term, StringComparison.OrdinalIgnoreCase);
                var chat = chats[m.ChatId];
                return new SearchItem
                {
                    MessageId = m.MessageId,
                    Content = m.Content,
                    ChatId = m.ChatId,
                    TimeStamp = Iso(m.Timestamp),
                    ChatType = chat.ChatType,
                    MessageType = m.MessageType,
                    Title = chat.Title,
                    Highlight = m.Content.Substring(0, at) + "<em>" + m.Content.Substring(at, term.Length) + "</em>" + m.Content.Substring(at + term.Length)
                };
            }).ToList();
            var suggestions = texts.SelectMany(m => m.Content.Split(new[] { ' ', ',', '.', '!', '?', ':', ';' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(w => w.StartsWith(term, StringComparison.OrdinalIgnoreCase) && !w.Equals(term, StringComparison.OrdinalIgnoreCase))
                .Select(w => w.ToLowerInvariant()).Distinct().OrderBy(w => w, StringComparer.Ordinal).Take(5).ToList();
            return new SearchResult { Items = items, Suggestions = suggestions };
        }

        /// <summary>The centre's events whose end falls in [StartDate, EndDate] (so running events count as upcoming), by start date.</summary>
        private EventPage Events(IResolveFieldContext ctx, bool thumbedOnly)
        {
            var user = Caller(ctx);
            var from = ParseTime(Arg(ctx, "StartDate"), "StartDate");
            var to = ParseTime(Arg(ctx, "EndDate"), "EndDate");
            var descending = ctx.GetArgument<bool?>("Decending") ?? false;
            var centre = _store.CentreOf(user)?.CentreGUID;
            var events = _store.Events.Where(e => string.Equals(e.CentreGuid, centre, StringComparison.OrdinalIgnoreCase) && e.EndDate >= from && e.EndDate <= to);
            if (thumbedOnly)
            {
                events = events.Where(e => _store.EventResponses.Any(r => r.EventId == e.EventId && r.User == user.Sub && r.EventType == "Thumb" && r.Response == "true"));
            }
            var all = (descending ? events.OrderByDescending(e => e.StartDate) : events.OrderBy(e => e.StartDate)).Select(e => new EventRow
            {
                CentreGuid = e.CentreGuid,
                EventId = e.EventId,
                Title = e.Title,
                Description = e.Description,
                StartDate = Iso(e.StartDate),
                EndDate = Iso(e.EndDate),
                EventType = e.EventType,
                ImageS3Key = e.Image
            }).ToList();
            var (items, next) = Page(all, Arg(ctx, "NextToken"), EventPageSize);
            return new EventPage { items = items, nextToken = next };
        }

        private EventResponseRow ResponseRowOf(EventResponse r, User user) => new()
        {
            EventId = r.EventId,
            UserId = user.Sub,
            EventType = r.EventType,
            Response = r.Response,
            Timestamp = Iso(r.Timestamp),
            PhoneNumber = user.PhoneNumber,
            FirstName = user.GivenName,
            LastName = user.FamilyName,
            Email = user.Email,
            RetailerName = _store.RetailerOf(user)?.RetailerName
        };

        // ---- mutations ----

        private ObjectGraphType BuildMutation()
        {
            var m = new ObjectGraphType { Name = "Mutation" };

            m.Field<AutoRegisteringObjectGraphType<HappinessRow>>("saveHappinessQuestion").Argument<StringGraphType>("Response").Argument<StringGraphType>("CentreGuid")
                .Resolve(ctx => Locked(() =>
                {
                    var user = Caller(ctx);
                    var centre = Arg(ctx, "CentreGuid") ?? _store.CentreOf(user)?.CentreGUID;
                    var question = _store.HappinessQuestions.FirstOrDefault(h => h.Active && string.Equals(h.CentreGuid, centre, StringComparison.OrdinalIgnoreCase));
                    if (question == null) throw new ExecutionError("There is no active question for this centre.");
                    var response = Arg(ctx, "Response");
                    if (!OptionsOf(question.Options).Contains(response)) throw new ExecutionError($"'{response}' is not an option of the question.");
                    _store.HappinessResponses[(user.Sub, question.CentreGuid.ToLowerInvariant())] = response;
                    _store.Print($"Happiness: {user.Email} answered {response}");
                    return HappinessRowOf(question, user);
                }));

            m.Field<BooleanGraphType>("consentToDocument").Argument<StringGraphType>("Key")
                .Resolve(ctx => Locked<object>(() =>
                {
                    var user = Caller(ctx);
                    var key = Arg(ctx, "Key");
                    if (!DocumentsOf(user).Any(d => d.Child.Document.S3Key == key)) throw new ExecutionError("Document not found.");
                    _store.Consents.Add((user.Sub, key));
                    _store.Print($"Consent: {user.Email} accepted {key}");
                    return true;
                }));

            m.Field<AutoRegisteringObjectGraphType<ChatRow>>("createChat").Argument<StringGraphType>("Title")
                .Resolve(ctx => Locked(() => CreateChat(Caller(ctx), Arg(ctx, "Title")?.Trim())));

            m.Field<AutoRegisteringObjectGraphType<UpdateChatRow>>("editChat").Argument<StringGraphType>("ChatId").Argument<StringGraphType>("ChatName")
                .Resolve(ctx => Locked(() =>
                {
                    var chat = ManagedChat(ctx);
                    var name = Arg(ctx, "ChatName")?.Trim();
                    if (string.IsNullOrEmpty(name)) throw new ExecutionError("ChatName is required.");
                    chat.Title = name;
                    chat.LastChange = DateTime.UtcNow;
                    var row = new UpdateChatRow { ChatId = chat.ChatId, CentreGuid = chat.CentreGuid, UserId = chat.MemberList.Select(x => x.Sub).ToList(), ChatName = name };
                    _store.Hub.Publish("subscribeToChatEdited", row, row.UserId);
                    return row;
                }));

            m.Field<AutoRegisteringObjectGraphType<DeleteChatRow>>("deleteChat").Argument<StringGraphType>("ChatId")
                .Resolve(ctx => Locked(() =>
                {
                    var chat = ManagedChat(ctx);
                    _store.Chats.Remove(chat);
                    _store.Messages.RemoveAll(x => x.ChatId == chat.ChatId);
                    var row = new DeleteChatRow { ChatId = chat.ChatId, CentreGuid = chat.CentreGuid, UserId = chat.MemberList.Select(x => x.Sub).ToList() };
                    _store.Print($"Chat: {Caller(ctx).Email} deleted '{chat.Title}'");
                    _store.Hub.Publish("subscribeToChatDeleted", row, row.UserId);
                    return row;
                }));

            m.Field<AutoRegisteringObjectGraphType<MessageRow>>("sendMessage2").Argument<StringGraphType>("ChatId").Argument<MessageTypeEnum>("MessageType").Argument<StringGraphType>("Content")
                .Resolve(ctx => Locked(() =>
                {
                    var user = Caller(ctx);
                    var chat = MemberChat(ctx);
                    var content = Arg(ctx, "Content");
                    if (string.IsNullOrEmpty(content)) throw new ExecutionError("Content is required.");
                    return Post(_store, chat, user.Sub, chat.MemberList.First(x => x.Sub == user.Sub).IsAdmin, content, ctx.GetArgument<string>("MessageType") ?? "Text", null, user.Email);
                }));

            m.Field<AutoRegisteringObjectGraphType<MessageRow>>("setMessageStatus2").Argument<StringGraphType>("ChatId").Argument<StringGraphType>("MessageId").Argument<MessageStatusEnum>("Status").Argument<StringGraphType>("Reply")
                .Resolve(ctx => Locked(() =>
                {
                    var user = Caller(ctx);
                    var chat = MemberChat(ctx);
                    var message = _store.Messages.FirstOrDefault(x => x.ChatId == chat.ChatId && x.MessageId == Arg(ctx, "MessageId")) ?? throw new ExecutionError("Message not found.");
                    switch (ctx.GetArgument<string>("Status"))
                    {
                        case "Sent": message.Sent = true; break;
                        case "Delivered": message.Delivered = true; break;
                        case "Seen": message.Delivered = message.Seen = true; break;
                        case "Replied":
                            var reply = Arg(ctx, "Reply");
                            if (string.IsNullOrEmpty(reply)) throw new ExecutionError("Reply is required.");
                            if (message.Options != null && message.Options.Count > 0 && !message.Options.Contains(reply)) throw new ExecutionError($"'{reply}' is not an option of the question.");
                            message.Replied = true;
                            message.Reply = reply;
                            _store.Print($"Chat: {user.Email} replied '{reply}' to '{message.Content}'");
                            var parts = message.Content.Split('|');
                            if (parts.Length == 3 && parts[0] == "StaffCard" && user.IsAdmin && _store.UserBySub(parts[1])?.StaffCard.PendingImageGuid == parts[2])
                            {
                                _store.DecideStaffCard(parts[1], reply == "Approve");
                            }
                            break;
                        default: throw new ExecutionError("Invalid Status.");
                    }
                    return MessageRowOf(chat, message);
                }));

            m.Field<AutoRegisteringObjectGraphType<ReceiptRow>>("sendReceipt").Argument<StringGraphType>("ChatId").Argument<StringGraphType>("MessageId").Argument<MessageStatusEnum>("Status")
                .Resolve(ctx => Locked(() =>
                {
                    var user = Caller(ctx);
                    var chat = MemberChat(ctx);
                    var message = _store.Messages.FirstOrDefault(x => x.ChatId == chat.ChatId && x.MessageId == Arg(ctx, "MessageId")) ?? throw new ExecutionError("Message not found.");
                    var status = ctx.GetArgument<string>("Status");
                    var member = chat.MemberList.First(x => x.Sub == user.Sub);
                    var now = DateTime.UtcNow;
                    if (status == "Seen") member.LastSeenReceipt = member.LastDeliveryReceipt = now;
                    else if (status == "Delivered") member.LastDeliveryReceipt = now;
                    return new ReceiptRow { ChatId = chat.ChatId, MessageId = message.MessageId, FromUserId = user.Sub, Status = status, ReceiptTimestamp = Iso(now) };
                }));

            foreach (var (field, type) in new[] { ("eventAddComment", "Comment"), ("eventAddStars", "Stars"), ("eventAddThumb", "Thumb") })
            {
                m.Field<AutoRegisteringObjectGraphType<EventResponseRow>>(field).Argument<StringGraphType>("EventId").Argument<StringGraphType>("Response")
                    .Resolve(ctx => Locked(() => Respond(Caller(ctx), Arg(ctx, "EventId"), type, Arg(ctx, "Response"))));
            }
            return m;
        }

        private ChatRow CreateChat(User user, string title)
        {
            if (string.IsNullOrEmpty(title)) throw new ExecutionError("Title is required.");
            var centre = _store.CentreOf(user)?.CentreGUID;
            var chat = new Chat { ChatId = Guid.NewGuid().ToString(), Title = title, ChatType = "All", CreatorSub = user.Sub, CentreGuid = centre, Created = DateTime.UtcNow, LastChange = DateTime.UtcNow };
            chat.MemberList.Add(new ChatMember { Sub = user.Sub, IsAdmin = user.IsAdmin });
            foreach (var admin in _store.Users.Where(u => u.IsAdmin && u.Sub != user.Sub && _store.CentreOf(u)?.CentreGUID == centre))
            {
                chat.MemberList.Add(new ChatMember { Sub = admin.Sub, IsAdmin = true });
            }
            _store.Chats.Add(chat);
            _store.Print($"Chat: {user.Email} created '{title}'");
            foreach (var member in chat.MemberList.Where(x => x.Sub != user.Sub))
            {
                _store.Hub.Publish("subscribeToAddUserToChat", ChatRowOf(_store, chat, member), new[] { member.Sub });
            }
            return ChatRowOf(_store, chat, chat.MemberList[0]);
        }

        /// <summary>A chat the caller may rename or delete: they created it or are one of its admins.</summary>
        private Chat ManagedChat(IResolveFieldContext ctx)
        {
            var user = Caller(ctx);
            var chat = MemberChat(ctx);
            if (chat.CreatorSub != user.Sub && !chat.MemberList.Any(x => x.Sub == user.Sub && x.IsAdmin)) throw new ExecutionError("Only the creator of the chat or an admin can change it.");
            return chat;
        }

        private static MessageRow Post(Store store, Chat chat, string fromSub, bool fromAdmin, string content, string type, List<string> options, string who)
        {
            var message = new Message
            {
                MessageId = Guid.NewGuid().ToString(),
                ChatId = chat.ChatId,
                FromUserId = fromSub,
                FromAdmin = fromAdmin,
                Content = content,
                MessageType = type,
                Options = options,
                Timestamp = DateTime.UtcNow,
                Sent = true,
                Delivered = false,
                Seen = false,
                CentreGuid = chat.CentreGuid
            };
            store.Messages.Add(message);
            chat.LastChange = message.Timestamp;
            store.Print($"Chat: {who} in '{chat.Title}': {content}");
            var row = MessageRowOf(chat, message);
            store.Hub.Publish("subscribeToSendMessage2", row, chat.MemberList.Select(x => x.Sub));
            return row;
        }

        /// <summary>
        /// A staff-card photo waiting for approval: a message "StaffCard|{user}|{image}" in the centre's "Staff Card
        /// Approvals" chat of its admins (made on first use), with Approve / Reject options an admin answers with setMessageStatus2.
        /// </summary>
        public static void PostStaffCardApproval(Store store, User user, string imageGuid)
        {
            var centre = store.CentreOf(user)?.CentreGUID;
            var chat = store.Chats.FirstOrDefault(c => c.Title == "Staff Card Approvals" && c.CentreGuid == centre);
            if (chat == null)
            {
                var admins = store.Users.Where(u => u.IsAdmin && store.CentreOf(u)?.CentreGUID == centre).ToList();
                if (admins.Count == 0) return;
                chat = new Chat { ChatId = Guid.NewGuid().ToString(), Title = "Staff Card Approvals", ChatType = "StaffCardApproval", CreatorSub = admins[0].Sub, CentreGuid = centre, Created = DateTime.UtcNow, LastChange = DateTime.UtcNow };
                chat.MemberList.AddRange(admins.Select(a => new ChatMember { Sub = a.Sub, IsAdmin = true }));
                store.Chats.Add(chat);
                foreach (var member in chat.MemberList) store.Hub.Publish("subscribeToAddUserToChat", ChatRowOf(store, chat, member), new[] { member.Sub });
            }
            Post(store, chat, user.Sub, false, $"StaffCard|{user.Sub}|{imageGuid}", "Image", new List<string> { "Approve", "Reject" }, user.Email);
        }

        private EventResponseRow Respond(User user, string eventId, string type, string response)
        {
            var item = _store.Events.FirstOrDefault(e => e.EventId == eventId && string.Equals(e.CentreGuid, _store.CentreOf(user)?.CentreGUID, StringComparison.OrdinalIgnoreCase)) ?? throw new ExecutionError("Event not found.");
            if (item.EventType != "EventPromotion") throw new ExecutionError("This event does not take responses.");
            var valid = type switch
            {
                "Stars" => int.TryParse(response, out var stars) && stars >= 1 && stars <= 5,
                "Thumb" => response == "true" || response == "false",
                _ => response != null
            };
            if (!valid) throw new ExecutionError($"Invalid {type} response '{response}'.");
            var existing = _store.EventResponses.FirstOrDefault(r => r.EventId == eventId && r.User == user.Sub && r.EventType == type);
            if (existing == null) _store.EventResponses.Add(existing = new EventResponse { EventId = eventId, User = user.Sub, EventType = type });
            existing.Response = response;
            existing.Timestamp = DateTime.UtcNow;
            _store.Print($"Event: {user.Email} {type} '{response}' on {item.Title}");
            return ResponseRowOf(existing, user);
        }

        // ---- subscriptions (pushed by the mutations above, to the users they concern) ----

        private ObjectGraphType BuildSubscription()
        {
            var s = new ObjectGraphType { Name = "Subscription" };
            s.Field<AutoRegisteringObjectGraphType<MessageRow>>("subscribeToSendMessage2").ResolveStream(ctx => _store.Hub.Feed("subscribeToSendMessage2", Caller(ctx).Sub));
            s.Field<AutoRegisteringObjectGraphType<ChatRow>>("subscribeToAddUserToChat").ResolveStream(ctx => _store.Hub.Feed("subscribeToAddUserToChat", Caller(ctx).Sub));
            s.Field<AutoRegisteringObjectGraphType<ChatRow>>("subscribeToDeleteUserFromChat").ResolveStream(ctx => _store.Hub.Feed("subscribeToDeleteUserFromChat", Caller(ctx).Sub));
            s.Field<AutoRegisteringObjectGraphType<UpdateChatRow>>("subscribeToChatEdited").ResolveStream(ctx => _store.Hub.Feed("subscribeToChatEdited", Caller(ctx).Sub));
            s.Field<AutoRegisteringObjectGraphType<DeleteChatRow>>("subscribeToChatDeleted").ResolveStream(ctx => _store.Hub.Feed("subscribeToChatDeleted", Caller(ctx).Sub));
            return s;
        }
    }
}

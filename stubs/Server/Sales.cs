// Part of the backend stand-in (stubs/Server): the Sales API the app's Sales.Api.Client calls (RetailerInfo, ValuesGrid,
// MissingSales, POST Sales) and POST alert/ValidateContactAssociation, computed from the store with the app's period rules:
// a daily retailer's collection period is the week starting on its WeekStart (one entry per day), a weekly retailer's is
// that week (one entry), a monthly retailer's the calendar month; the last complete period is the week holding today-7
// (DateTimeUtil.GetDatesOfWeek(Today.AddDays(-7), WeekStart)) or last month, as the app works it out. POST Sales takes
// the value of one whole entry: StartDate and EndDate are its day (daily), or the first and last day of its week or month.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Cydarex.Server
{
    public enum PeriodKind { None, Day, Week, Month }

    public static class Periods
    {
        public static readonly string[] Labels = { "", "Gross Sales", "Net Sales", "Click & Collect", "Transactions", "Comment", "Closed" };
        public static readonly string[] DataTypes = { "", "decimal", "decimal", "decimal", "int", "varchar", "bit" };
        public static readonly string[] Descriptions =
        {
            "",
            "Total sales including VAT, before refunds",
            "Sales excluding VAT, after refunds and discounts",
            "Sales of orders collected in store",
            "Number of till transactions",
            "Anything unusual about the period, e.g. why sales were out of the expected range",
            "The store was closed for the whole period"
        };

        /// <summary>The audit types that carry the sale amount (Gross Sales, Net Sales).</summary>
        public static readonly int[] SaleAmountTypes = { 1, 2 };

        public static PeriodKind Kind(Retailer r) => r.SalesCollectionType?.ToLowerInvariant() switch
        {
            "daily sales" => PeriodKind.Day,
            "turnover - week" => PeriodKind.Week,
            "turnover - calendar month" => PeriodKind.Month,
            _ => PeriodKind.None
        };

        public static DateTime WeekStartOf(DateTime date, DayOfWeek first)
        {
            var day = date.Date;
            while (day.DayOfWeek != first) day = day.AddDays(-1);
            return day;
        }

        /// <summary>The collection period holding a date: the week from WeekStart for daily and weekly retailers, the month for monthly ones.</summary>
        public static (DateTime Start, DateTime End) Holding(Retailer r, DateTime date)
        {
            if (Kind(r) == PeriodKind.Month)
            {
                var start = new DateTime(date.Year, date.Month, 1);
                return (start, start.AddMonths(1).AddDays(-1));
            }
            var weekStart = WeekStartOf(date, r.FirstDay);
            return (weekStart, weekStart.AddDays(6));
        }

        public static (DateTime Start, DateTime End) LastComplete(Retailer r, DateTime today) =>
            Kind(r) == PeriodKind.Month ? Holding(r, new DateTime(today.Year, today.Month, 1).AddMonths(-1)) : Holding(r, today.AddDays(-7));

        /// <summary>The first day of the entry a date belongs to: the day itself (daily), its week (weekly) or its month (monthly).</summary>
        public static DateTime EntryKey(Retailer r, DateTime date) => Kind(r) == PeriodKind.Day ? date.Date : Holding(r, date).Start;

        public static IEnumerable<DateTime> EntryKeys(Retailer r, DateTime from, DateTime to)
        {
            var seen = new HashSet<DateTime>();
            for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
            {
                if (seen.Add(EntryKey(r, day))) yield return EntryKey(r, day);
            }
        }

        /// <summary>BRC year and week of a day: the week (from WeekStart) holding it, numbered within the year of the week's first day.</summary>
        public static (int Year, int Week) Brc(Retailer r, DateTime date)
        {
            var weekStart = WeekStartOf(date, r.FirstDay);
            var firstOfYear = new DateTime(weekStart.Year, 1, 1);
            while (firstOfYear.DayOfWeek != r.FirstDay) firstOfYear = firstOfYear.AddDays(1);
            return (weekStart.Year, (weekStart - firstOfYear).Days / 7 + 1);
        }

        public static DateTime Utc(DateTime date) => DateTime.SpecifyKind(date.Date, DateTimeKind.Utc);

        /// <summary>Reads a date as written ("2020-04-30", "2020-04-30T00:00:00Z", "…+01:00"): the calendar day the client meant.</summary>
        public static DateTime? ParseDay(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value)) return value.DateTime.Date;
            return null;
        }
    }

    public static class SalesApi
    {
        public static void Map(IEndpointRouteBuilder app, BackendServer server)
        {
            var store = server.Store;

            app.MapGet("/sales/RetailerInfo/{retailerGuid}", (HttpContext ctx, string retailerGuid) =>
            {
                if (server.Auth.UserFromIdToken(ctx) == null) return Http.Unauthorized();
                lock (store.Sync)
                {
                    var r = store.Retailers.FirstOrDefault(x => string.Equals(x.RetailerGUID, retailerGuid, StringComparison.OrdinalIgnoreCase));
                    if (r == null) return Http.Message(404, "Retailer not found");
                    var centre = store.Centres.FirstOrDefault(c => string.Equals(c.CentreGUID, r.CentreGUID, StringComparison.OrdinalIgnoreCase));
                    return Http.Json(new
                    {
                        r.RetailerID,
                        r.RetailerName,
                        centre?.CentreName,
                        CentreGUID = centre?.CentreGUID,
                        r.RetailerGUID,
                        r.UiCulture,
                        r.WeekStart,
                        r.IsCurrentlyParticipating,
                        r.SalesCollectionType
                    });
                }
            });

            app.MapGet("/sales/ValuesGrid/{retailerId:int}", (HttpContext ctx, int retailerId) =>
            {
                if (server.Auth.UserFromIdToken(ctx) == null) return Http.Unauthorized();
                string dateText = ctx.Request.Query["date"];
                var date = Periods.ParseDay(dateText);
                if (!string.IsNullOrEmpty(dateText) && date == null) return Http.Message(400, "Invalid date");
                lock (store.Sync)
                {
                    var r = store.Retailers.FirstOrDefault(x => x.RetailerID == retailerId);
                    if (r == null) return Http.Message(404, "Retailer not found");
                    return Http.Json(ValuesGrid(store, r, date));
                }
            });

            app.MapGet("/sales/MissingSales/{retailerId:int}", (HttpContext ctx, int retailerId) =>
            {
                if (server.Auth.UserFromIdToken(ctx) == null) return Http.Unauthorized();
                lock (store.Sync)
                {
                    var r = store.Retailers.FirstOrDefault(x => x.RetailerID == retailerId);
                    if (r == null) return Http.Message(404, "Retailer not found");
                    return Http.Json(MissingSales(store, r));
                }
            });

            app.MapPost("/sales/Sales", async (HttpContext ctx) =>
            {
                var user = server.Auth.UserFromIdToken(ctx);
                if (user == null) return Http.Unauthorized();
                JsonElement input;
                try { input = await JsonSerializer.DeserializeAsync<JsonElement>(ctx.Request.Body); }
                catch (JsonException) { return Http.Message(400, "Invalid body"); }
                lock (store.Sync)
                {
                    var error = InsertAudit(store, user, input);
                    return error == null ? Http.Json(true) : Http.Message(error.Value.Status, error.Value.Message);
                }
            });

            app.MapPost("/sales/alert/ValidateContactAssociation", async (HttpContext ctx) =>
            {
                if (server.Auth.UserFromIdToken(ctx) == null) return Http.Unauthorized();
                JsonElement body;
                try { body = await JsonSerializer.DeserializeAsync<JsonElement>(ctx.Request.Body); }
                catch (JsonException) { return Http.Message(400, "Invalid body"); }
                lock (store.Sync)
                {
                    var valid = ValidateContact(store, Str(body, "CentreGUID"), Str(body, "ContactEmail"), Str(body, "AreaIDs"), Str(body, "IsManager"));
                    return Results.Text(valid ? "true" : "false", "text/plain");
                }
            });
        }

        /// <summary>The audit values of the period holding the date, or of the last complete period; one row per audit type (per day for daily retailers).</summary>
        public static List<object> ValuesGrid(Store store, Retailer r, DateTime? date)
        {
            var rows = new List<object>();
            if (Periods.Kind(r) == PeriodKind.None) return rows;
            var period = date.HasValue ? Periods.Holding(r, date.Value) : Periods.LastComplete(r, DateTime.Today);
            foreach (var key in Periods.EntryKeys(r, period.Start, period.End))
            {
                var end = Periods.Kind(r) == PeriodKind.Day ? key : period.End;
                var (lower, upper) = Tolerance(store, r, key);
                foreach (var type in r.AuditTypes.OrderBy(t => t))
                {
                    store.Sales.TryGetValue((r.RetailerID, type, key), out var value);
                    rows.Add(new
                    {
                        AuditTypeId = type,
                        Label = Periods.Labels[type],
                        DataType = Periods.DataTypes[type],
                        Value = value,
                        Description = Periods.Descriptions[type],
                        StartDate = Periods.Utc(key),
                        EndDate = Periods.Utc(end),
                        LowerToleranceValue = lower,
                        UpperToleranceValue = upper
                    });
                }
            }
            return rows;
        }

        /// <summary>
        /// The expected sale-amount range of an entry: half to one and a half times the mean of the retailer's last
        /// eight entered amounts before it, or the seed's range when there is no history yet.
        /// </summary>
        public static (decimal Lower, decimal Upper) Tolerance(Store store, Retailer r, DateTime key)
        {
            var amounts = store.Sales
                .Where(s => s.Key.Retailer == r.RetailerID && Periods.SaleAmountTypes.Contains(s.Key.AuditType) && s.Key.Key < key)
                .OrderByDescending(s => s.Key.Key)
                .Select(s => decimal.TryParse(s.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : (decimal?)null)
                .Where(d => d.HasValue).Take(8).Select(d => d.Value).ToList();
            if (amounts.Count == 0) return (r.LowerTolerance, r.UpperTolerance);
            var mean = amounts.Average();
            return (Math.Round(mean * 0.5m, 2), Math.Round(mean * 1.5m, 2));
        }

        public static string SaleAmount(Store store, Retailer r, DateTime key)
        {
            foreach (var type in Periods.SaleAmountTypes.Where(r.AuditTypes.Contains))
            {
                if (store.Sales.TryGetValue((r.RetailerID, type, key), out var value) && !string.IsNullOrEmpty(value)) return value;
            }
            return null;
        }

        public static bool IsClosed(Store store, Retailer r, DateTime key) =>
            store.Sales.TryGetValue((r.RetailerID, 6, key), out var value) && string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// One row per day from the retailer's start to the end of its last complete period (the app counts the days of a
        /// month). Weekly and monthly entries put their amount on the period's first day and their state on every day.
        /// </summary>
        public static List<object> MissingSales(Store store, Retailer r)
        {
            var rows = new List<object>();
            if (Periods.Kind(r) == PeriodKind.None) return rows;
            var last = Periods.LastComplete(r, DateTime.Today);
            for (var day = r.StartDate; day <= last.End; day = day.AddDays(1))
            {
                var key = Periods.EntryKey(r, day);
                var amount = SaleAmount(store, r, key);
                var closed = IsClosed(store, r, key);
                var brc = Periods.Brc(r, day);
                rows.Add(new
                {
                    SalesDate = Periods.Utc(day),
                    Value = day == key ? amount : null,
                    SalesMissing = amount == null && !closed ? 1 : 0,
                    IsClosed = closed,
                    BrcYear = brc.Year,
                    BrcWeek = brc.Week
                });
            }
            return rows;
        }

        private static (int Status, string Message)? InsertAudit(Store store, User user, JsonElement input)
        {
            if (input.ValueKind != JsonValueKind.Object) return (400, "Invalid body");
            var retailerId = Int(input, "RetailerId");
            var type = Int(input, "AuditTypeId");
            var start = Periods.ParseDay(Str(input, "StartDate"));
            var end = Periods.ParseDay(Str(input, "EndDate"));
            var value = Str(input, "Value");
            var r = store.Retailers.FirstOrDefault(x => x.RetailerID == retailerId);
            if (r == null) return (404, "Retailer not found");
            if (!string.Equals(r.RetailerGUID, user.RetailerGUID, StringComparison.OrdinalIgnoreCase)) return (403, "The user does not belong to this retailer");
            if (Periods.Kind(r) == PeriodKind.None || !r.IsCurrentlyParticipating) return (400, "The retailer does not collect sales");
            if (!r.AuditTypes.Contains(type)) return (400, $"Audit type {type} is not collected for this retailer");
            if (start == null || end == null || end < start) return (400, "Invalid StartDate or EndDate");
            var key = Periods.EntryKey(r, start.Value);
            if (key < r.StartDate || start.Value > DateTime.Today) return (400, "The date is outside the retailer's collection period");
            var period = Periods.Kind(r) == PeriodKind.Day ? (Start: start.Value, End: start.Value) : Periods.Holding(r, start.Value);
            if (start.Value != period.Start || end.Value != period.End)
                return (400, $"StartDate and EndDate must be those of the collection period ({period.Start:yyyy-MM-dd} to {period.End:yyyy-MM-dd})");

            if (!string.IsNullOrEmpty(value))
            {
                var ok = Periods.DataTypes[type] switch
                {
                    "decimal" => decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _),
                    "int" => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _),
                    "bit" => value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("false", StringComparison.OrdinalIgnoreCase),
                    _ => value.Length <= 2000
                };
                if (!ok) return (400, $"Invalid {Periods.DataTypes[type]} value '{value}' for {Periods.Labels[type]}");
                store.Sales[(r.RetailerID, type, key)] = Periods.DataTypes[type] == "bit" ? value.ToLowerInvariant() : value;
            }
            else
            {
                store.Sales.Remove((r.RetailerID, type, key));
            }
            store.Print($"Sales: {Str(input, "UserEmail") ?? user.Email} set {r.RetailerName} {Periods.Labels[type]} for {key:yyyy-MM-dd} to {value ?? "null"}");
            return null;
        }

        private static bool ValidateContact(Store store, string centreGuid, string email, string areaIds, string isManager)
        {
            var contact = store.UserByEmail(email);
            var centre = store.CentreOf(contact);
            if (contact == null || centre == null || !string.Equals(centre.CentreGUID, centreGuid, StringComparison.OrdinalIgnoreCase)) return false;
            if (string.Equals(isManager, "true", StringComparison.OrdinalIgnoreCase) && !contact.IsManager) return false;
            var areas = (areaIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(a => int.TryParse(a, out var id) ? id : -1).ToList();
            return areas.Count == 0 || areas.Any(contact.Areas.Contains);
        }

        public static string Str(JsonElement e, string name)
        {
            foreach (var p in e.EnumerateObject())
            {
                if (!string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) continue;
                return p.Value.ValueKind switch
                {
                    JsonValueKind.String => p.Value.GetString(),
                    JsonValueKind.Null or JsonValueKind.Undefined => null,
                    _ => p.Value.GetRawText()
                };
            }
            return null;
        }

        private static int Int(JsonElement e, string name) => int.TryParse(Str(e, name), out var v) ? v : 0;
    }
}

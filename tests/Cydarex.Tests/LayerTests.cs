/*
 * Checks the data validator, the sale entry definitions, the token storage service and the sales
 * web service directly, without the UI. Culture-dependent checks read the static App.RetailerInfo
 * that RetailerCulture sets. The web service is fed canned HTTP responses by the Answer handler,
 * so no network is involved.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Infrastructure.EntryDefinitions;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Cydarex.Webservice;
using Microsoft.IdentityModel.Tokens;
using Sales.Api.Client._generated;
using Sales.Api.Client.Auth.Implementations;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>The rules of the services, managers and web-service layers, through the project's own classes.</summary>
    public class LayerTests
    {
        /// <summary>
        /// Replaces the static retailer info, which is shared state, so every later validation or
        /// formatting call in the same test sees the new culture.
        /// </summary>
        static void RetailerCulture(string culture) =>
            App.RetailerInfo = new DailySalesRetailerEntity { CultureInfo = new CultureInfo(culture), FirstDayOfWeek = DayOfWeek.Monday };

        /// <summary>
        /// Builds an entry with a tolerance of 100 to 1000 and a sales period that starts 30 days
        /// back; only the type, the value and the closed flag vary between cases.
        /// </summary>
        static EntryInputItemData Entry(EntryTypes type, string value, bool closed = false) =>
            new EntryInputItemData { Type = (int)type, Value = value, IsClosed = closed, LowerToleranceValue = 100, UpperToleranceValue = 1000, StartSalesPeriodDate = DateTime.Today.AddDays(-30) };

        [Fact]
        public void SaleAmounts_AreRequiredNumbersUnderTheLimit_InTheRetailersCulture()
        {
            RetailerCulture("en-GB");
            var validator = new DataValidator();
            // ValidateEntry writes its result to ValidationText instead of returning it, so this
            // helper reads that text back.
            string Validate(EntryInputItemData entry) { validator.ValidateEntry(entry); return entry.ValidationText; }

            // Whitespace counts as missing, but a closed entry may be empty. Text with letters is
            // not an amount. 600,000,000 exceeds the limit, and only the part of the format before
            // its first placeholder is compared. A currency sign with grouping commas is accepted.
            Assert.Equal(ErrorMessageConstants.MessageEntryRequired, Validate(Entry(EntryTypes.GrossSales, " ")));
            Assert.Equal(string.Empty, Validate(Entry(EntryTypes.GrossSales, "", closed: true)));
            Assert.Equal(ErrorMessageConstants.MessageEntryInvalidAmount, Validate(Entry(EntryTypes.NetSales, "12abc")));
            Assert.StartsWith(ErrorMessageConstants.MessageSaleAmountLimitExceededFormat.Split('{')[0], Validate(Entry(EntryTypes.GrossSales, "600,000,000")));
            Assert.Equal(string.Empty, Validate(Entry(EntryTypes.GrossSales, "£1,234.50")));

            var gross = new GrossSaleEntryDefinition();
            // Unformatted values use a dot and keep two decimals. Formatting groups thousands and
            // pads to two decimals, so 1234.5 becomes 1,234.50 in en-GB and 1.234,50 in de-DE,
            // where the separators swap.
            Assert.Equal("1234.50", gross.GetUnformattedValue("£1,234.50"));
            Assert.Equal("1,234.50", gross.GetCultureFormattedValue("1234.5"));
            RetailerCulture("de-DE");
            Assert.Equal("1234.50", gross.GetUnformattedValue("1.234,50"));
            Assert.Equal("1.234,50", gross.GetCultureFormattedValue("1234.5"));
        }

        /// <summary>
        /// Builds a three-part token whose payload holds an exp claim in Unix seconds; the header
        /// and signature parts are fixed text.
        /// </summary>
        static string Jwt(DateTimeOffset expires) =>
            "eyJhbGciOiJSUzI1NiJ9." + Base64UrlEncoder.Encode("{\"exp\":" + expires.ToUnixTimeSeconds() + ",\"username\":\"u\"}") + ".c2ln";

        [Fact]
        public async Task CachedAccessToken_CountsAsExpiredTenSecondsBeforeItsExpiry()
        {
            // Points the app-data variable at a new temporary directory before the caches are
            // built, so no tokens from another run are present.
            Environment.SetEnvironmentVariable("CYDAREX_APPDATA", Directory.CreateTempSubdirectory("cydarex-test-").FullName);
            var tokens = new TokenStorageService(new SecuredCache(), new MonkeyCacheWrapper());

            // A token that expires in five seconds falls inside the ten-second margin, so no
            // access token is returned. One that expires in five minutes is returned unchanged.
            var nearlyExpired = Jwt(DateTimeOffset.UtcNow.AddSeconds(5));
            Assert.True(await tokens.TrySaveTokens("id", nearlyExpired, "refresh"));
            Assert.Equal(string.Empty, await tokens.GetValidAccessToken());

            var valid = Jwt(DateTimeOffset.UtcNow.AddMinutes(5));
            await tokens.TrySaveTokens("id", valid, "refresh");
            Assert.Equal(valid, await tokens.GetValidAccessToken());
            Assert.True(await tokens.HasCachedToken());

            tokens.RemoveCachedTokens();
            Assert.False(await tokens.HasCachedToken());
        }

        /// <summary>
        /// Answers every request with the same status and JSON body, so the client never reaches
        /// the network and the base URL given below is never contacted.
        /// </summary>
        sealed class Answer : HttpMessageHandler
        {
            readonly HttpStatusCode _status;
            readonly string _body;
            public Answer(HttpStatusCode status, string body) { _status = status; _body = body; }
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
                Task.FromResult(new HttpResponseMessage(_status) { Content = new StringContent(_body, Encoding.UTF8, "application/json") });
        }

        static SalesDataApiWebservice SalesApi(HttpStatusCode status, string body) =>
            new SalesDataApiWebservice(new SalesApiClient(new AWSCognitoSigner(), "http://127.0.0.1:9/sales/", new HttpClient(new Answer(status, body))), null);

        [Fact]
        public async Task SalesApi_SignsOutOn401_AndReportsOtherFailuresAsServerErrors()
        {
            // A 401 becomes UnAuthorizedException carrying the body's message. A 500 becomes
            // ApiClientException whose text is the server-error format filled with the status
            // code. A 200 body is parsed into entries, and each value is kept as its string.
            var unauthorised = await Assert.ThrowsAsync<UnAuthorizedException>(() => SalesApi(HttpStatusCode.Unauthorized, "{\"message\":\"Token expired\"}").GetMissingSales(1001));
            Assert.Equal("Token expired", unauthorised.Message);

            var failed = await Assert.ThrowsAsync<ApiClientException>(() => SalesApi(HttpStatusCode.InternalServerError, "{}").GetRetailerInfo(Guid.NewGuid()));
            Assert.Equal(string.Format(ErrorMessageConstants.MessageServerErrorFormat, 500), failed.Message);

            var grid = await SalesApi(HttpStatusCode.OK, "[{\"AuditTypeId\":1,\"Value\":\"12.50\",\"StartDate\":\"2024-05-06T00:00:00Z\"}]").GetLastPeriodSalesEntry(1001);
            Assert.Equal("12.50", Assert.Single(grid).Value);
        }
    }
}

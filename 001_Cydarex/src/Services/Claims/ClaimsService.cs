/*
 * Reads the user's feature permissions from the payload of the stored ID token. GetParsedPayload
 * splits the token, base64url-decodes its middle section and parses it as JSON. GetUserClaimsList
 * picks ten known claims out of that JSON, and the other two public methods filter or search the
 * list. The token is read and decoded again on every call.
 */
using Newtonsoft.Json.Linq;
using Cydarex.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Cydarex.Services
{
    public class ClaimsService : IClaimsService
    {
        /// <summary>
        /// The claim values that count as menu items.
        /// </summary>
        private static string[] menuClaimsOrdered = new[]
        {
                ClaimsValues.CanViewBenchmarks, ClaimsValues.CanViewMessages, ClaimsValues.CanViewAnnouncements, ClaimsValues.CanViewStaffCard, ClaimsValues.CanEditDailySales,
                ClaimsValues.CanEditSalesHistory, ClaimsValues.CanViewRetailerReports, ClaimsValues.CanViewDocuments, ClaimsValues.CanViewEvents, ClaimsValues.CanViewDiscounts
        };

        private readonly ITokenStorageService _tokenStorage;

        public ClaimsService(ITokenStorageService tokenStorage)
        {
            _tokenStorage = tokenStorage;
        }

        public async Task<List<string>> GetUserClaimsOnMenuItems()
        {
            var allClaims = await GetUserClaimsList();
            // Keeps only values found in menuClaimsOrdered. The result keeps the order of
            // GetUserClaimsList, not the order of this array.
            return allClaims.Where(c => menuClaimsOrdered.Contains(c)).ToList();
        }

        public async Task<bool> HasClaimOnFeature(string claim)
        {
            var claimList = await GetUserClaimsList();
            return claimList?.Contains(claim) ?? false;
        }

        /// <summary>
        /// Each entry is the string value of a claim in the payload. Claims absent from the payload
        /// give null through the ?. and are dropped, so a payload holding two of the ten gives a
        /// two-item list in the order written here.
        /// </summary>
        public async Task<List<string>> GetUserClaimsList()
        {
            var parsed = await GetParsedPayload();

            List<string> list = new List<string>
            {
                parsed[ClaimsValues.CanEditDailySales]?.ToObject<string>(),
                parsed[ClaimsValues.CanEditSalesHistory]?.ToObject<string>(),
                parsed[ClaimsValues.CanViewRetailerReports]?.ToObject<string>(),
                parsed[ClaimsValues.CanViewBenchmarks]?.ToObject<string>(),
                parsed[ClaimsValues.CanViewMessages]?.ToObject<string>(),
                parsed[ClaimsValues.CanViewAnnouncements]?.ToObject<string>(),
                parsed[ClaimsValues.CanViewStaffCard]?.ToObject<string>(),
                parsed[ClaimsValues.CanViewDocuments]?.ToObject<string>(),
                parsed[ClaimsValues.CanViewEvents]?.ToObject<string>(),
                parsed[ClaimsValues.CanViewDiscounts]?.ToObject<string>()
            };

            var claimList = list.Where(c => (c != null)).ToList();
            return claimList;
        }

        /// <summary>
        /// A JWT has three dot-separated sections (header, payload, signature), so index 1 is the
        /// payload. Base64UrlEncoder.Decode handles the URL-safe alphabet and missing padding
        /// before producing the JSON text.
        /// </summary>
        private async Task<JObject> GetParsedPayload()
        {
            string idToken = await _tokenStorage.GetIdToken();
            var sectionArray = idToken.Split(".");
            string payloadString = sectionArray[1];

            var jsonpayload = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Decode(payloadString);
            return JObject.Parse(jsonpayload);
        }
    }
}

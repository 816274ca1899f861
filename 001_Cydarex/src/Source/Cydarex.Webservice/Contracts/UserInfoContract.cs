/*
 * Maps user attributes such as name, email, phone and a custom retailer attribute from JSON.
 */
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts
{
    public class UserInfoContract
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone_number")]
        public string Phone { get; set; }

        [JsonProperty("given_name")]
        public string GivenName { get; set; }

        [JsonProperty("family_name")]
        public string FamilyName { get; set; }

        /// <summary>
        /// Read from the custom:retailerguid attribute and kept as a string, not parsed into a Guid
        /// here.
        /// </summary>
        [JsonProperty("custom:retailerguid")]
        public string RetailerGuid { get; set; }
    }
}

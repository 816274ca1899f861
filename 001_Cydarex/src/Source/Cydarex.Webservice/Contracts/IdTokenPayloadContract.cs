/*
 * Maps the claims of an ID token's JSON payload, adding subject, groups, usernames and audience to
 * the inherited expiration.
 */
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts
{
    public class IdTokenPayloadContract: JWTPayloadContract
    {
        [JsonProperty("sub")]
        public string Subject { get; set; }

        [JsonProperty("cognito:groups")]
        public string[] CognitoGroups { get; set; }

        [JsonProperty("cognito:username")]
        public string CognitoUsername { get; set; }

        [JsonProperty("given_name")]
        public string GivenName { get; set; }

        /// <summary>
        /// TokenVerifier.VerifyPayload compares this with the client id, and a mismatch yields
        /// InValidAudience.
        /// </summary>
        [JsonProperty("aud")]
        public string Audience { get; set; }
    }
}

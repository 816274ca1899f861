/*
 * Maps an access token's JSON payload, adding the group list and user name to the inherited
 * expiration.
 */
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts
{
    public class AccessTokenPayloadContract : JWTPayloadContract
    {
        [JsonProperty("cognito:groups")]
        public string[] CognitoGroups { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }
    }
}

/*
 * Maps a token response carrying ID, access and refresh tokens as strings, with expires_in as an
 * integer and the token type.
 */
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts
{
    // https://openid.net/specs/openid-connect-core-1_0.html#TokenResponse
    public class JsonWebTokenContract
    {
        [JsonProperty("id_token")]
        public string IDToken { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Kept as the raw integer from the response; no absolute expiry time is computed here.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }
    }
}

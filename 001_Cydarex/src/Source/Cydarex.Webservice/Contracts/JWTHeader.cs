/*
 * Reads a token header's key id and algorithm; TokenVerifier matches the key id against fetched
 * keys.
 */
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts
{
    public class JWTHeader
    {
        [JsonProperty("kid")]
        public string KeyId { get; set; }

        [JsonProperty("alg")]
        public string Algorithm { get; set; }
    }
}

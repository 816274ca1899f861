/*
 * Base type for token payloads, reading the exp claim as a long.
 */
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts
{
    public class JWTPayloadContract
    {
        [JsonProperty("exp")]
        public long Expiration { get; set; }
    }
}

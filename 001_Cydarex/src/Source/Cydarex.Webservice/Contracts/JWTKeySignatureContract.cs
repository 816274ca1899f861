/*
 * Holds the key set fetched by TokenVerifier; Keys is a public field, not a property.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Cydarex.Webservice.Contracts
{
    public class JWTKeySignatureContract
    {
        [JsonProperty("keys")]
        public IEnumerable<JWTKeyContract> Keys;
    }
}

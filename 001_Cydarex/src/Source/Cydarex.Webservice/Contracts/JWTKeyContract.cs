/*
 * Describes one public key from a JSON key set.
 */
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts
{
    public class JWTKeyContract
    {
        [JsonProperty("alg")]
        public string Algorithm { get; set; }

        [JsonProperty("kid")]
        public string KeyId { get; set; }

        /// <summary>
        /// The exponent and modulus are base64url strings, which IsVerifiedSignature decodes with
        /// FromBase64Url before importing them.
        /// </summary>
        [JsonProperty("e")]
        public string RSAExponent { get; set; }

        [JsonProperty("n")]
        public string RSAModulus { get; set; }

        [JsonProperty("use")]
        public string Use { get; set; }
    }
}

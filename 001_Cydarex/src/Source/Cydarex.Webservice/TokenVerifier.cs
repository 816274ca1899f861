/*
 * Checks a Cognito ID token in a fixed order. It decodes the header, fetches the pool's public key
 * set, confirms the header's key id is in that set, verifies the RSA SHA-256 signature with the
 * matching key, and then checks expiry and audience in the payload. VerifyIdToken returns the
 * first failing TokenVerificationResult, or Verified when every check passes. Exceptions become
 * UnknownError, except that failures inside IsVerifiedSignature are reported as InvalidSignature.
 * The key set is downloaded again on every call.
 */
using Microsoft.IdentityModel.Tokens;
using Cydarex.Enums;
using Cydarex.Extensions;
using Cydarex.Webservice.Contracts;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Cydarex.Webservice
{
    public class TokenVerifier : ITokenVerifier
    {
        private readonly IHttpClientFactory _httpClientFactory;
        public TokenVerifier(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<TokenVerificationResult> VerifyIdToken(string token, string userPoolId, string clientId, string region)
        {
            try
            {
                // A token with fewer than three sections that gets past the key check fails inside
                // IsVerifiedSignature, so it is reported as InvalidSignature rather than
                // UnknownError.
                var tokenSections = token.Split(".");
                var header = tokenSections[0];
                var jsonheader = Base64UrlEncoder.Decode(header);
                var jwtHeader = jsonheader.ToDeserializedObject<JWTHeader>();

                var jwtKeySignature = await FetchJWTKeySignature(userPoolId, region);

                // If the fetched set or its Keys list is null, this line throws and the result is
                // UnknownError.
                bool headerKeyIdExistsInCognitoKeys = (jwtKeySignature.Keys.Select(c => c.KeyId)).Contains(jwtHeader.KeyId);

                if (!headerKeyIdExistsInCognitoKeys)
                    return TokenVerificationResult.KeyIdNotFound;

                // This cannot be null because the key id was just found; if several keys share
                // that id, the first one is used.
                var publicKey = jwtKeySignature.Keys.FirstOrDefault(c => c.KeyId == jwtHeader.KeyId);
                if (!IsVerifiedSignature(token, publicKey.RSAModulus, publicKey.RSAExponent))
                    return TokenVerificationResult.InvalidSignature;

                var payload = tokenSections[1];
                var payloadVerificationResult = VerifyPayload(payload, clientId);
                if (payloadVerificationResult != TokenVerificationResult.Verified)
                    return payloadVerificationResult;
            }
            catch (Exception)
            {
                return TokenVerificationResult.UnknownError;
            }
            return TokenVerificationResult.Verified;
        }

        private static byte[] FromBase64Url(string base64Url)
        {
            // Restores the '=' padding that base64url drops: length 6 gives 6 % 4 = 2, so "==" is
            // appended; a remainder of 3 adds "="; a remainder of 1 adds "===", which
            // FromBase64String rejects with an exception.
            string padded = base64Url.Length % 4 == 0 ? base64Url : base64Url + "====".Substring(base64Url.Length % 4);
            // Maps the URL-safe alphabet back to the standard base64 characters.
            string base64 = padded.Replace("_", "/").Replace("-", "+");
            return Convert.FromBase64String(base64);
        }

        /// <summary>
        /// Builds the key set URL from AWS_ENDPOINT_URL when that variable is set and non-empty,
        /// trimming trailing slashes and adding exactly one, so an endpoint ending in "//" ends in
        /// a single "/" before the pool id; otherwise it uses the region's Cognito host.
        /// </summary>
        private async Task<JWTKeySignatureContract> FetchJWTKeySignature(string userPoolId, string region)
        {
            var httpClient = _httpClientFactory.CreateClient();
            // get key set from https://cognito-idp.{region}.amazonaws.com/{userPoolId}/.well-known/jwks.json
            string keys_url = (Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL") is string endpointUrl && endpointUrl.Length > 0 ? endpointUrl.TrimEnd('/') + "/" : "https://cognito-idp." + region + ".amazonaws.com/")
                                        + userPoolId + "/.well-known/jwks.json";
            // Network and JSON failures are not caught here; they reach VerifyIdToken's catch and
            // become UnknownError.
            var response = await httpClient.GetAsync(keys_url).ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync();

            var contract = json.ToDeserializedObject<JWTKeySignatureContract>();
            return contract;
        }

        /// <summary>
        /// Rebuilds the RSA public key from the base64url modulus and exponent and hashes the UTF-8
        /// bytes of the header and payload sections, joined by a dot exactly as received. It then
        /// checks the third section as a PKCS#1 v1.5 SHA-256 signature over that hash. Any
        /// exception, such as bad base64 or a missing section, is written to the console and
        /// treated as an invalid signature.
        /// </summary>
        private bool IsVerifiedSignature(string token, String modulus, String exponent)
        {
            try
            {
                String[] parts = token.Split('.');
                var rsaCrypto = new RSACryptoServiceProvider();
                RSAParameters parameters = new RSAParameters()
                {
                    Modulus = FromBase64Url(modulus),
                    Exponent = FromBase64Url(exponent)
                };
                rsaCrypto.ImportParameters(parameters);
                SHA256 sha256 = SHA256.Create();
                byte[] hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));
                RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsaCrypto);
                rsaDeformatter.SetHashAlgorithm("SHA256");
                var validSignature = rsaDeformatter.VerifySignature(hash, FromBase64Url(parts[2]));
                return validSignature;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("ERROR:[" + ex.Message + "]");
                return false;
            }
        }

        /// <summary>
        /// Expiry is checked before audience, so an expired token with the wrong audience reports
        /// Expired. The audience must equal clientId exactly under ordinal, case-sensitive string
        /// equality, and decode or deserialize failures give UnknownError.
        /// </summary>
        private TokenVerificationResult VerifyPayload(string payload, string clientId)
        {
            try
            {
                var jsonPayload = Base64UrlEncoder.Decode(payload);
                var idPayloadContract = jsonPayload.ToDeserializedObject<IdTokenPayloadContract>();

                if (idPayloadContract.IsExpired())
                {
                    return TokenVerificationResult.Expired;
                }

                var validAudience = idPayloadContract.Audience == clientId;
                if (!validAudience)
                {
                    return TokenVerificationResult.InValidAudience;
                }
            }
            catch (Exception)
            {
                return TokenVerificationResult.UnknownError;
            }

            return TokenVerificationResult.Verified;
        }

    }
}

/*
 * Builds the form fields for an authorization-code token request. The base supplies grant_type
 * "authorization_code" and client_id, and ConstructContent appends code_verifier, code and
 * redirect_uri in that order. IdentityService.RequestJsonWebTokenForAuthorization creates it with
 * the verifier from its last CreateAuthUrl call.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Cydarex.Webservice
{
    public class AuthorizeGrantContent : GrantTypeContent
    {
        private readonly string _code;
        private readonly string _codeVerifier;
        private readonly string _redirectUri;

        public AuthorizeGrantContent(string code, string verifier, string redirectUri, string appClientId) : base("authorization_code", appClientId)
        {
            _code = code;
            _codeVerifier = verifier;
            _redirectUri = redirectUri;
        }

        public string AuthorizationCode { get; set; }

        /// <summary>
        /// Appends to the base class's own list, so the result has five pairs, with grant_type and
        /// client_id first.
        /// </summary>
        public override List<KeyValuePair<string, string>> ConstructContent()
        {
            var paramsContent = GetParamsContent();
            paramsContent.Add(new KeyValuePair<string, string>("code_verifier", _codeVerifier));
            paramsContent.Add(new KeyValuePair<string, string>("code", _code));
            paramsContent.Add(new KeyValuePair<string, string>("redirect_uri", _redirectUri));
            return paramsContent;
        }
    }
}

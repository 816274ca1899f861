/*
 * Builds the form fields for a refresh-token request. The base adds grant_type "refresh_token" and
 * client_id, and ConstructContent appends the refresh_token pair, giving three pairs in all.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Cydarex.Webservice
{
    public class RefreshTokenGrantContent : GrantTypeContent
    {
        private string _refreshToken;

        public RefreshTokenGrantContent(string refreshToken, string appClientId) : base("refresh_token", appClientId)
        {
            _refreshToken = refreshToken;
        }

        public override List<KeyValuePair<string, string>> ConstructContent()
        {
            var paramsContent = GetParamsContent();
            paramsContent.Add(new KeyValuePair<string, string>("refresh_token", _refreshToken));

            return paramsContent;
        }
    }
}

/*
 * Base for token-request form bodies. The constructor seeds a list with grant_type and client_id,
 * and each subclass's ConstructContent adds its own pairs to that same list before IdentityService
 * posts it to the token endpoint.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Cydarex.Webservice
{
    public abstract class GrantTypeContent
    {
        private List<KeyValuePair<string, string>> _paramsContent;

        public abstract List<KeyValuePair<string, string>> ConstructContent();

        public GrantTypeContent(string grantType, string appClientId)
        {
            _paramsContent = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", grantType),
                new KeyValuePair<string, string>("client_id", appClientId)
            };
        }

        protected List<KeyValuePair<string, string>> GetParamsContent()
        {
            return _paramsContent;
        }
    }

}

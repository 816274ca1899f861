/*
 * Maps a GraphQL response whose getMyDocumentsRequiringConsent field holds a list of documents.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts.GraphQL
{
    public class DocumentForConsentContract
    {
        [JsonProperty("getMyDocumentsRequiringConsent")]
        public IEnumerable<DocumentForConsentContractData> Data { get; set; }
    }


    /// <summary>
    /// Each document is read into key, title and description strings whose C# names match the JSON
    /// names.
    /// </summary>
    public class DocumentForConsentContractData
    {
        [JsonProperty("Key")]
        public string Key { get; set; }
        
        [JsonProperty("Title")]
        public string Title { get; set; }
        
        [JsonProperty("Description")]
        public string Description { get; set; }
    }
}

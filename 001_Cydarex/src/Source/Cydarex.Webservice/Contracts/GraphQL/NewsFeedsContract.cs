/*
 * Maps a GraphQL getNews response into one page of items plus a nextToken string. Each item
 * carries a centre id, text, post date and image URL, all kept as strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Webservice.Contracts.GraphQL
{
    public class NewsFeedContract
    {
        [JsonProperty("getNews")]
        public NewsFeedContractData NewsFeedData { get; set; }
    }

    public class NewsFeedContractData
    {
        [JsonProperty("nextToken")]
        public string NextToken { get; set; }
        
        [JsonProperty("items")]
        public IEnumerable<NewsFeedContractDataItem> Items { get; set; }
    }
    
    public class NewsFeedContractDataItem
    {
        [JsonProperty("CentreGuid")]
        public string CentreGuid { get; set; }

        /// <summary>
        /// The JSON field Text is exposed as PostText, and PostDate as CreatedDateTime, so the C#
        /// names differ from the wire names.
        /// </summary>
        [JsonProperty("Text")]
        public string PostText { get; set; }
        
        [JsonProperty("PostDate")]
        public string CreatedDateTime { get; set; }
        
        [JsonProperty("ImgUrl")]
        public string ImageUrl { get; set; }
    }
}

/*
 * One page of messages bound to the JSON keys nextToken, scannedCount and items, with the messages
 * held in an ObservableCollection.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
    public class MessagesData
    {
        [JsonProperty("nextToken")]
        public string NextToken { get; set; }

        [JsonProperty("scannedCount")]
        public int ScannedCount { get; set; }

        [JsonProperty("items")]
        public ObservableCollection<MessageData> Messages { get; set; }
    }
}

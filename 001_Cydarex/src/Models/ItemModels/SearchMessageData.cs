/*
 * One message search hit: ids, content, chat and message type, title and Highlight, each bound to
 * the JSON key named like its property.
 */
using System;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
    public class SearchMessageData
    {
        [JsonProperty("MessageId")]
        public string MessageId { get; set; }

        [JsonProperty("Content")]
        public string Content { get; set; }

        [JsonProperty("ChatId")]
        public string ChatId { get; set; }

        /// <summary>
        /// Newtonsoft.Json parses this into a DateTime from the key TimeStamp, capital S included.
        /// </summary>
        [JsonProperty("TimeStamp")]
        public DateTime TimeStamp { get; set; }

        [JsonProperty("ChatType")]
        public string ChatType { get; set; }

        [JsonProperty("MessageType")]
        public string MessageType { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Highlight")]
        public string Highlight { get; set; }
    }
}

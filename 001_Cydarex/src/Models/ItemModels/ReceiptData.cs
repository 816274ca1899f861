/*
 * A receipt for one message in a chat: sender id, status and receipt time, all strings bound to
 * JSON keys named like the properties.
 */
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
    public class ReceiptData
    {
        [JsonProperty("ChatId")]
        public string ChatId { get; set; }

        [JsonProperty("MessageId")]
        public string MessageId { get; set; }

        [JsonProperty("FromUserId")]
        public string FromUserId { get; set; }

        [JsonProperty("Status")]
        public string Status { get; set; }

        [JsonProperty("ReceiptTimestamp")]
        public string ReceiptTimestamp { get; set; }
    }
}

/*
 * Binds ReceiptData to the JSON key sendReceipt for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities.MessagesEntity
{
    public class SendReceiptEntity
    {
        [JsonProperty("sendReceipt")]
        public ReceiptData ReceiptData { get; set; }
    }
}

/*
 * Carries a chat id, a query timestamp and a NextToken as strings.
 */
namespace Cydarex.Models.ItemModels
{
    public class MessageRequestModel
    {
        public string ChatId { get; set; }
        public string QueryTimestamp { get; set; }
        public string NextToken { get; set; }
    }
}

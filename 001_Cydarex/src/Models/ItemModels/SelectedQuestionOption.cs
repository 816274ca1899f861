/*
 * Names the chat, message and option chosen for a question message.
 */
namespace Cydarex.Models.ItemModels
{
    public class SelectedQuestionOption
    {
        public string ChatId { get; set; }
        public string MessageId { get; set; }
        public string SelectedOption { get; set; }
    }
}

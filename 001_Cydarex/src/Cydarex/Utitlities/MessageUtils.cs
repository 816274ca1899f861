/*
 * Nested enums for message status and message content type.
 */
namespace Cydarex.Utitlities
{
	public class MessageUtils
	{
		public enum MessageStatus
		{
			Sent,
			Delivered,
			Seen,
			Replied
		}
		public enum MessageType
		{
			Text,
			Image,
			Video,
			Attachment,
			Question
		}

		public MessageUtils()
		{
		}
	}
}

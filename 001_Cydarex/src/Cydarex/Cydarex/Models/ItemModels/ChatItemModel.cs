/*
 * Adds message fields to ChatData. DateTimeText is computed again on every read by calling the
 * Friendly extension on Timestamp with true.
 */
using System;
using Cydarex.Extensions;

namespace Cydarex.Models.ItemModels
{
	public class ChatItemModel : ChatData
	{
		public string Message { get; set; }
		public string MessageId { get; set; }
		public DateTime Timestamp { get; set; }
		public string Status { get; set; }
		public string DateTimeText => SetDateText();

		string SetDateText()
		{
			return Timestamp.Friendly(true);
		}
	}
}

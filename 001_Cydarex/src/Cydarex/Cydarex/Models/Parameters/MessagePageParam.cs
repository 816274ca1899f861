/*
 * Navigation parameters for a message page: which chat and message, its title and type, a
 * timestamp, and whether search is on.
 */
using System;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Parameters
{
	public class MessagePageParam
	{
		public string ChatId { get; set; }
		public string MessageId { get; set; }
		public string ChatTitle { get; set; }
		public string ChatType { get; set; }
		public DateTime TimeStamp { get; set; }
		public bool HasSearch { get; set; }
	}
}

/*
 * JSON shape of one chat message: the sender, the content and type, delivery state, the user ids
 * in the chat, and reply options together with the chosen reply.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
	public class MessageData
	{
		[JsonProperty("ChatId")]
		public string ChatId { get; set; }

		/// <summary>
		/// The timestamp stays a string; ChatItemModel keeps a DateTime instead, so a conversion
		/// sits between the two.
		/// </summary>
		[JsonProperty("Timestamp")]
		public string Timestamp { get; set; }

		[JsonProperty("FromUserId")]
		public string FromUserId { get; set; }

		[JsonProperty("FromAdmin")]
		public bool FromAdmin { get; set; }

		[JsonProperty("Content")]
		public string Content { get; set; }

		[JsonProperty("MessageType")]
		public string MessageType { get; set; }

		/// <summary>
		/// Sent, Delivered and Seen are separate plain bools, and a missing key reads as false.
		/// </summary>
		[JsonProperty("Sent")]
		public bool Sent { get; set; }

		[JsonProperty("Delivered")]
		public bool Delivered { get; set; }

		[JsonProperty("Seen")]
		public bool Seen { get; set; }

		[JsonProperty("MessageId")]
		public string MessageId { get; set; }

		[JsonProperty("ChatUserIds")]
		public List<string> ChatUserIds { get; set; }

		[JsonProperty("CentreGuid")]
		public string CentreGuid { get; set; }

		/// <summary>
		/// Options holds the choices offered for a reply, while Replied and Reply record whether
		/// one was given and what it was.
		/// </summary>
		[JsonProperty("Options")]
		public List<string> Options { get; set; }

		[JsonProperty("Replied")]
		public bool Replied { get; set; }

		[JsonProperty("Reply")]
		public string Reply { get; set; }
	}
}

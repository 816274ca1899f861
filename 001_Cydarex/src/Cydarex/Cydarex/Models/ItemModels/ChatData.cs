/*
 * JSON shape of one chat, with a JsonProperty attribute on each key. ChatItemModel and
 * ChatUserModel build on it.
 */
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
	public class ChatData
	{
		[JsonProperty("ChatId")]
		public string ChatId { get; set; }

		[JsonProperty("UserId")]
		public string UserId { get; set; }

		[JsonProperty("Email")]
		public string Email { get; set; }

		[JsonProperty("PhoneNumber")]
		public string PhoneNumber { get; set; }

		[JsonProperty("Title")]
		public string Title { get; set; }

		[JsonProperty("UserName")]
		public string UserName { get; set; }

		/// <summary>
		/// IsAdmin is a plain bool, so a missing key deserializes as false.
		/// </summary>
		[JsonProperty("IsAdmin")]
		public bool IsAdmin { get; set; }

		/// <summary>
		/// LastChange and Created stay strings, so no date parsing happens during deserialization.
		/// </summary>
		[JsonProperty("LastChange")]
		public string LastChange { get; set; }

		[JsonProperty("Created")]
		public string Created { get; set; }

		[JsonProperty("CentreGuid")]
		public string CentreGuid { get; set; }

		[JsonProperty("ChatType")]
		public string ChatType { get; set; }

		[JsonProperty("RetailerName")]
		public string RetailerName { get; set; }

		/// <summary>
		/// The delivery and seen receipts are strings as well, not flags or dates.
		/// </summary>
		[JsonProperty("LastDeliveryReceipt")]
		public string LastDeliveryReceipt { get; set; }

		[JsonProperty("LastSeenReceipt")]
		public string LastSeenReceipt { get; set; }

		[JsonProperty("GroupId")]
		public string GroupId { get; set; }

		/// <summary>
		/// This is nullable, unlike IsAdmin, so a missing key stays null and does not collapse to
		/// false.
		/// </summary>
		[JsonProperty("IsCreator")]
		public bool? IsCreator { get; set; }
	}
}

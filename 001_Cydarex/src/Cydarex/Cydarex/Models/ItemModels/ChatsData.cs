/*
 * One page of chats as returned in JSON: the items, a scanned count and a nextToken for fetching
 * the following page.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
	public class ChatsData
	{
		[JsonProperty("nextToken")]
		public string NextToken { get; set; }

		[JsonProperty("scannedCount")]
		public int ScannedCount { get; set; }

		[JsonProperty("items")]
		public List<ChatData> Chats { get; set; }
	}
}

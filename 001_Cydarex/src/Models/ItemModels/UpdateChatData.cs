/*
 * Describes a chat's id, centre and name, plus its members under the JSON key UserId, which holds
 * a list of user ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
    public class UpdateChatData
    {
        [JsonProperty("ChatId")]
        public string ChatId { get; set; }

        [JsonProperty("CentreGuid")]
        public string CentreGuid { get; set; }

        [JsonProperty("UserId")]
        public List<string> UserId { get; set; }

        [JsonProperty("ChatName")]
        public string ChatName { get; set; }
    }
}

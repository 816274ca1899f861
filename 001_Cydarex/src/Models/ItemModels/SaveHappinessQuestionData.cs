/*
 * Carries a centre id, a question, a response and its options, with the options held as one string
 * rather than a list.
 */
using Newtonsoft.Json;

namespace Cydarex.Models.ItemModels
{
    public class SaveHappinessQuestionData
    {
        [JsonProperty("CentreGuid")]
        public string CentreGuid { get; set; }

        [JsonProperty("Response")]
        public string Response { get; set; }

        [JsonProperty("Question")]
        public string Question { get; set; }

        [JsonProperty("Options")]
        public string Options { get; set; }
    }
}

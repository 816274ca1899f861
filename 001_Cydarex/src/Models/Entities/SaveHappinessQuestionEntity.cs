/*
 * Binds SaveHappinessQuestionData to the JSON key saveHappinessQuestion for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities
{
    public class SaveHappinessQuestionEntity
    {
        [JsonProperty("saveHappinessQuestion")]
        public SaveHappinessQuestionData SaveHappinessQuestionData { get; set; }
    }
}

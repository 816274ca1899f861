/*
 * Wraps ActiveHappinessQuestionData so Newtonsoft.Json binds it to the JSON key
 * getActiveHappinessQuestion.
 */
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities
{
    public class ActiveHappinessQuestionEntity
    {
        [JsonProperty("getActiveHappinessQuestion")]
        public ActiveHappinessQuestionData ActiveHappinessQuestionData { get; set; }
    }
}

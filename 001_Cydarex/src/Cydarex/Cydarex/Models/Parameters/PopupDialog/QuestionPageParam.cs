/*
 * Passes the active question data to the question page.
 */
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Parameters
{
	public class QuestionPageParam
	{
		public ActiveHappinessQuestionData ActiveHappinessQuestionData { get; set; }
	}
}

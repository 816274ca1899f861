/*
 * Three nested data holders for weekly questions: a week number owns its questions, and each
 * question owns its answer options as id-and-text pairs.
 */
using System.Collections.Generic;
namespace Cydarex.Models
{
	public class WeekQuestionEntity
	{
		public int WeekNumber { get; set; }
		public IEnumerable<QuestionEntity> QuestionList { get; set; }
	}

	public class QuestionEntity
	{
		public int QuestionId { get; set; }
		public string Question { get; set; }
		public IEnumerable<AnswerEntity> AnswerOptions { get; set; }
	}

	public class AnswerEntity
	{
		public int AnswerId { get; set; }
		public string AnswerText { get; set; }
	}
}

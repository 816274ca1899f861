/*
 * Options for the turnover entry page: the month entry plus flags for refreshing after submit,
 * read-only mode and showing questions.
 */
using Cydarex.Models.Entities;

namespace Cydarex.Models.Parameters
{
	public class TurnoverEntryPageParam
	{
		public TurnoverMonthEntryEntity MonthEntryEntity { get; set; }

		public bool RefreshMenuOnPostSubmission { get; set; }

		public bool RefreshMissingSalesOnPostSubmission { get; set; }

		public bool IsReadOnlyMode { get; set; }

		public bool ShowQuestions { get; set; }
	}
}

/*
 * Options for the week entry page: the week entity, post-submit question and refresh flags, and
 * read-only mode.
 */
using Cydarex.Models.Entities;

namespace Cydarex.Models.Parameters
{
	public class WeekEntryPageParam
	{
		public WeekEntryEntity WeekEntry { get; set; }

		public bool ShowQuestionOnPostSubmission { get; set; }
		public bool RefreshMenuOnPostSubmission { get; set; }
		public bool RefreshMissingSalesOnPostSubmission { get; set; }

		public bool IsReadOnlyMode { get; set; }
	}
}

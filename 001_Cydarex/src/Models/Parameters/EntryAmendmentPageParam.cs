/*
 * Options for amending a day entry: the selected day, post-submit refresh and question flags, and
 * read-only mode.
 */
using Cydarex.Infrastructure;

namespace Cydarex.Models.Parameters
{
	public class EntryAmendmentPageParam
	{
		public DayEntryEntity SelectedDayEntry { get; set; }
		public bool RefreshMenuOnPostSubmission { get; set; }
		public bool ShowQuestionOnPostSubmission { get; set; }
		public bool RefreshMissingSalesPageOnPostSubmission { get; set; }
		public bool IsReadOnlyMode { get; set; }
	}
}

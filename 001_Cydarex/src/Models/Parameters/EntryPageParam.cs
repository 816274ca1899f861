/*
 * Options for the day entry page: the selected day, the other days of its week, and flags for
 * refreshing the menu and the missing-sales page after submit and the outstanding count on going
 * back.
 */
using System.Collections.Generic;
using Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Models.Parameters
{
	public class EntryPageParam
	{
		public DayEntryEntity SelectedDayEntry { get; set; }
		public IEnumerable<DayEntryEntity> DayEntriesOfWeek { get; set; }
		public bool RefreshMenuOnPostSubmission { get; set; }
		public bool RefreshMissingSalesPageOnPostSubmission { get; set; }
		public bool RefreshOutstandingCountOnBack { get; set; }
	}
}

/*
 * Holds one day's sales-entry form: the date, its list of input items, and a read-only flag. The
 * list and the flag go through the base class's SetProperty, but EntryDate is a plain
 * auto-property.
 */
using System;
using System.Collections.Generic;
using Cydarex.Infrastructure;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models
{
	public class DayEntryEntity : NotifiableObject
	{
		private List<EntryInputItemData> _entryInputItemDataList;
		private bool _isReadOnlyMode;

		public DateTime EntryDate { get; set; }
		public List<EntryInputItemData> EntryInputItemDataList
		{
			get => _entryInputItemDataList;
			set => SetProperty(ref _entryInputItemDataList, value);
		}

		/// <summary>
		/// When set, the day's inputs are meant to be shown without editing; the flag is stored
		/// here only and does not touch the items in the list.
		/// </summary>
		public bool IsReadOnlyMode
		{
			get => _isReadOnlyMode;
			set => SetProperty(ref _isReadOnlyMode, value);
		}
	}
}

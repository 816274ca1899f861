/*
 * Holds one week's start and end dates and its input items.
 */
using System;
using System.Collections.Generic;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities
{
    public class WeekEntryEntity
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add items without a null check.
        /// </summary>
        public List<EntryInputItemData> EntryInputItemDataList { get; set; } =
            new List<EntryInputItemData>();
    }
}

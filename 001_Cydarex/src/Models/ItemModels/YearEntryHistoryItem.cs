/*
 * Groups one year's MonthEntryHistoryItem rows for display.
 */
using System.Collections;
using System.Collections.Generic;

namespace Cydarex.Models.ItemModels
{
    public class YearEntryHistoryItem
    {
        public int Year { get; set; }
        public IEnumerable<MonthEntryHistoryItem> MonthEntries { get; set; }
    }
}

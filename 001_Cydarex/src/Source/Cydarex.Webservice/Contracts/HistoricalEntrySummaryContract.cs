/*
 * Describes a span from a start week and year to an end week and year, with the dates that lack
 * entries.
 */
using System;
using System.Collections.Generic;

namespace Cydarex.Webservice.Contracts
{
    public class HistoricalEntrySummaryContract
    {
        public int StartWeekNumber { get; set; }
        public int StartWeekYear { get; set; }
        public int EndWeekNumber { get; set; }
        public int EndWeekYear { get; set; }
        public IEnumerable<DateTime> MissingEntryDates { get; set; }

    }
}

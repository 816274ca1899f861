/*
 * One week's entries: year, week number, the per-day entries and a status string.
 */
using System.Collections.Generic;

namespace Cydarex.Webservice.Contracts
{
    public class WeekEntryContract
    {
        public int Year { get; set; }
        public int WeekNumber { get; set; }
        public IEnumerable<DayEntryContract> DaySalesEntries { get; set; }
        public string Status { get; set; }
    }

}

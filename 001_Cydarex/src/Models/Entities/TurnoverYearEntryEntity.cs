/*
 * Groups one year's TurnoverMonthEntryEntity items under that Year.
 */
using System.Collections.Generic;

namespace Cydarex.Models.Entities
{
    public class TurnoverYearEntryEntity
    {
        public int Year { get; set; }
        public IEnumerable<TurnoverMonthEntryEntity> MonthEntries { get; set; }
    }
}

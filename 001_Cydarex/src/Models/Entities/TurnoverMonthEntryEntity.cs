/*
 * Holds the entries recorded for one month of one year.
 */
using System.Collections.Generic;

namespace Cydarex.Models.Entities
{
    public class TurnoverMonthEntryEntity
    {
        public int Month { get; set; }

        public int Year { get; set; }

        public List<EntryEntity> EntryData { get; set; }
    }
}

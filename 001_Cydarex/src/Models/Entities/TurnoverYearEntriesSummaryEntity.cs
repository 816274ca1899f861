/*
 * Collects per-year turnover entries, each grouping its own month entries.
 */
using System.Collections.Generic;

namespace Cydarex.Models.Entities
{
    public class TurnoverYearEntriesSummaryEntity
    {
        public IEnumerable<TurnoverYearEntryEntity> YearEntryEntities { get; set; }
    }
}

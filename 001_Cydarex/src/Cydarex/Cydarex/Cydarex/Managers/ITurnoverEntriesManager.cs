/*
 * Contract for monthly turnover entries: fetching a month by month and year or the last month,
 * submitting with changed entry-type ids, listing yearly history, counting outstanding history,
 * and checking whether sales were entered.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;

namespace Cydarex.Managers
{
    public interface ITurnoverEntriesManager
    {
        Task<TurnoverMonthEntryEntity> FetchTurnoverEntry(int month, int year);
        Task<TurnoverMonthEntryEntity> FetchLastMonthTurnoverEntry();
        Task SubmitTurnoverEntry(TurnoverMonthEntryEntity entry, IEnumerable<int> entryTypeIdsWithChanges);
        Task<IEnumerable<YearEntryHistoryItem>> FetchYearEntries();
        Task<int> FetchOutstandingHistoryDataCount();
        bool IsMonthSalesDataEntered(TurnoverMonthEntryEntity monthEntryData);
    }
}

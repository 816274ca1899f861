/*
 * Contract for weekly sale entries: fetching the last period's week or a week by start date,
 * listing history, submitting with changed value ids, and counting outstanding history.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;

namespace Cydarex.Managers
{
    public interface IWeeklyEntriesManager
    {
        Task<WeekEntryEntity> FetchLastSalePeriodWeekEntry();
        Task<WeekEntryEntity> FetchWeekEntry(System.DateTime startDate);
        Task<IEnumerable<WeekEntryHistoryItem>> FetchHistoryItemList();
        Task SubmitTurnoverEntry(WeekEntryEntity weekEntry, IEnumerable<int> idsWithValueChanges);
        Task<int> FetchOutstandingHistoryDataCount();
    }
}

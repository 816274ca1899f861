/*
 * Contract for daily sale entries: fetching last week's or a given date's day entries, submitting
 * one day with changed entry-type ids or a whole week, a local last-week cache that can be
 * generated blank, saved per day index and cleared, and missing-data calendar months with helpers
 * to pick the latest month and test it for missing days.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Models;
using Cydarex.Models.ItemModels;

namespace Cydarex.Managers
{
    public interface IDailyEntriesManager
    {
        Task<IEnumerable<DayEntryEntity>> FetchLastWeekDayEntries();
        Task<IEnumerable<DayEntryEntity>> FetchDayEntries(DateTime entryDate);
        Task SubmitDayEntry(DayEntryEntity dayEntryEntity, IEnumerable<int> entryTypeIdsWithChanges);
        Task SubmitLastWeekData(IEnumerable<DayEntryEntity> lastWeekDayEntries);
        Task<IEnumerable<MissingDataMonthCalendarModel>> FetchMissingSalesCalendarItemList(bool isCompleteLastWeekDayEntryies);
        IEnumerable<DayEntryEntity> GetCachedLastWeekDayEntries();
        Task GenerateBlankLastWeekDailyEntriesCache();
        void SaveDayEntryToCache(DayEntryEntity dayEntry, int dayIndex);
        MissingDataMonthCalendarModel ExtractLatestMissingMonthData(IEnumerable<MissingDataMonthCalendarModel> monthDataList);
        bool MissingDataMonthHasMissingDayEntry(MissingDataMonthCalendarModel missingMonthData);
        /// <summary>
        /// The last-week count is synchronous; the history count is asynchronous and takes a
        /// completion flag.
        /// </summary>
        int GetOutstandingLastWeekDataCount();
        Task<int> FetchOutstandingHistoryDataCount(bool isCompleteLastWeekData);
        void ClearCachedEntries();
        EntryInputItemData ExtractEntryAmountInputItemData(DayEntryEntity dayEntry);
        Task<bool> IsLastWeekDataCompleted();
    }
}

/*
 * Turns the sales API's value grid and missing-sales list into per-day entry models, per-week
 * calendars and per-month calendars. It also keeps up to seven day entries in a local cache under
 * the keys sale_entry_day_0 to sale_entry_day_6. The last-week flow fetches the last period's grid
 * and stores blank entries. Cached entries can be read back and counted, and are removed once they
 * are submitted. The history flow groups missing-sales rows by month, newest first, and builds
 * week rows of day slots. A slot is filled only for a past day in a month the retailer took full
 * part in, and these rows feed the missing-day counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sales.Api.Client._generated;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Extensions;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Cydarex.Utitlities;
using Cydarex.Webservice;
using HelperMethodsUtil = Cydarex.Utitlities.HelperMethodsUtil;

namespace Cydarex.Managers
{
    /// <summary>
    /// Reaches the sales API through the base class (FetchValuesGrid, FetchLastPeriodValuesGrid,
    /// FetchMissingSales, SubmitEntries, SubmitDayEntries) and sets or checks the auth token before
    /// most remote calls.
    /// </summary>
    public class DailyEntriesManager : BaseEntriesManager, IDailyEntriesManager
    {
        private readonly IDataValidator _dataValidator;
        private readonly IErrorLogger _errorLogger;        
        private readonly IMonkeyCacheWrapper _monkeyCache;
        /// <summary>
        /// Kept here as well as passed to the base, because the calendar methods cast its
        /// RetailerInfo to DailySalesRetailerEntity to read FirstDayOfWeek.
        /// </summary>
        private readonly IRetailerInfoManager _retailerInfoManager;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly ILocalNotificationService _localNotificationService;


        public DailyEntriesManager(
            ILocalNotificationService localNotificationService, 
            IDataValidator dataValidator, 
            IErrorLogger errorLogger, 
            IMonkeyCacheWrapper monkeyCache, 
            IPollyService pollyService, 
            IRetailerInfoManager retailerInfoManager,
            IAuthenticationManager authenticationManager,
            IUserInfoManager userInfoManager, 
            ISalesDataApiWebservice salesDataApiWebservice
            ) : base(pollyService, salesDataApiWebservice, userInfoManager, retailerInfoManager)
        {
            _localNotificationService = localNotificationService;
            _dataValidator = dataValidator;
            _errorLogger = errorLogger;
            _monkeyCache = monkeyCache;
            _retailerInfoManager = retailerInfoManager;
            _authenticationManager = authenticationManager;
        }

        public async Task<IEnumerable<DayEntryEntity>> FetchDayEntries(DateTime entryDateInPeriod)
        {            
            // The token is set inside FetchValuesGridForSpecificDate, so this method makes no auth
            // call of its own.
            IEnumerable<ValueGridResponse> valuesGrid = await FetchValuesGridForSpecificDate(entryDateInPeriod);

            List<DayEntryEntity> entriesOfWeek = ExtractDayEntries(valuesGrid).ToList();

            return entriesOfWeek;
        }


        public async Task<bool> IsLastWeekDataCompleted()
        {
            await _authenticationManager.SetAccessToken(testExpired: false);

            IEnumerable<ValueGridResponse> valuesGrid = await FetchLastPeriodValuesGrid();

            // A non-null empty grid returns false here; a non-empty grid is turned into day
            // entries and judged by the week-completeness extension.
            if (valuesGrid?.Any() == false)
            {
                return false;
            }

            List<DayEntryEntity> lastWeekDayEntries = ExtractDayEntries(valuesGrid).ToList();

            return lastWeekDayEntries.IsCompleteDailySalesEntryForTheWeek();
        }

        public async Task<IEnumerable<DayEntryEntity>> FetchLastWeekDayEntries()
        {
            await _authenticationManager.GetValidIdToken();

            IEnumerable<ValueGridResponse> valuesGrid = await FetchLastPeriodValuesGrid();
                       
            // An empty grid is reported as an exception carrying the no-sales-data message instead
            // of an empty list, so callers must handle the throw.
            if (!valuesGrid.Any())
            {
                throw new Exception(ErrorMessageConstants.MessageNoSalesData);
            }

            List<DayEntryEntity> entriesOfWeek = ExtractDayEntries(valuesGrid).ToList();

            return entriesOfWeek;
        }

        public int GetOutstandingLastWeekDataCount()
        {
            var lastWeekDayEntries = GetCachedLastWeekDayEntries();

            // Days not found in the cache count as outstanding. For example, five cached days of
            // which three are complete gives 7 - 3 = 4.
            return 7 - (lastWeekDayEntries.Any() 
                ?  lastWeekDayEntries.CompletedDaySaleEntriesCount() 
                : 0);
        }

        /// <summary>
        /// Reads the seven fixed slots in index order and skips empty ones, so the result can hold
        /// fewer than seven entries and a gap does not shift later days.
        /// </summary>
        public IEnumerable<DayEntryEntity> GetCachedLastWeekDayEntries()
        {
            List<DayEntryEntity> lastWeekDayEntries = new List<DayEntryEntity>();
            for (int i = 0; i < 7; i++)
            {
                string cacheKey = string.Format("sale_entry_day_{0}", i);

                DayEntryEntity cachedDayEntry = _monkeyCache.GetFromCache<DayEntryEntity>(cacheKey);

                if (cachedDayEntry != null)
                {
                    lastWeekDayEntries.Add(cachedDayEntry);
                }
            }
            return lastWeekDayEntries;
        }

        /// <summary>
        /// Seeds the cache from the last period's grid. Each day entry is stored at the slot
        /// matching its position in ExtractDayEntries' output, so the first date found goes to slot
        /// 0.
        /// </summary>
        public async Task GenerateBlankLastWeekDailyEntriesCache()
        {            
            IEnumerable<ValueGridResponse> lastWeekValuesGrid = await FetchLastPeriodValuesGrid();

            if (!lastWeekValuesGrid.Any())
            {
                throw new Exception(ErrorMessageConstants.MessageNoSalesData);
            }

            List<DayEntryEntity> entriesOfWeek = ExtractDayEntries(lastWeekValuesGrid).ToList();

            int index = 0;
            foreach (var entry in entriesOfWeek)
            {
                foreach (var fieldEntry in entry.EntryInputItemDataList)
                {
                    // Every field of a day is passed to the validator before that day is written
                    // to the cache.
                    _dataValidator.ValidateEntry(fieldEntry);
                }
                    

                // Only the first seven entries line up with the slots that
                // GetCachedLastWeekDayEntries and the clear methods use; an eighth date would go
                // to sale_entry_day_7 and never be read back.
                string cacheKey = string.Format("sale_entry_day_{0}", index);
                _monkeyCache.SaveToCache(entry, cacheKey);

                index++;
            }    
        }

        public async Task SubmitLastWeekData(IEnumerable<DayEntryEntity> lastWeekDayEntries)
        {
            await _authenticationManager.SetAccessToken(testExpired: false);
            // The cache is cleared only after the submit finishes. If the submit throws, the
            // exception skips RemoveCachedEntries and the user's cached entries stay.
            await SubmitDayEntries(lastWeekDayEntries);
            RemoveCachedEntries();
        }

        /// <summary>
        /// dayIndex picks the slot (0 to 6 are the ones read back). A cache failure is logged and
        /// swallowed, so the caller is never told the save failed.
        /// </summary>
        public void SaveDayEntryToCache(DayEntryEntity dayEntry, int dayIndex)
        {
            try
            {
                string cacheKey = string.Format("sale_entry_day_{0}", dayIndex);
                _monkeyCache.SaveToCache(dayEntry, cacheKey);
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
            }
        }

        /// <summary>
        /// Removes the same seven keys as the private RemoveCachedEntries. It is public so callers
        /// can throw away cached entries without submitting.
        /// </summary>
        public void ClearCachedEntries()
        {
            var keys = new[]
            {
                string.Format("sale_entry_day_{0}", 0),
                string.Format("sale_entry_day_{0}", 1),
                string.Format("sale_entry_day_{0}", 2),
                string.Format("sale_entry_day_{0}", 3),
                string.Format("sale_entry_day_{0}", 4),
                string.Format("sale_entry_day_{0}", 5),
                string.Format("sale_entry_day_{0}", 6),
            };
            _monkeyCache.RemoveFromCache(keys);
        }
        private void RemoveCachedEntries()
        {
            var keys = new[]
            {
                string.Format("sale_entry_day_{0}", 0),
                string.Format("sale_entry_day_{0}", 1),
                string.Format("sale_entry_day_{0}", 2),
                string.Format("sale_entry_day_{0}", 3),
                string.Format("sale_entry_day_{0}", 4),
                string.Format("sale_entry_day_{0}", 5),
                string.Format("sale_entry_day_{0}", 6),
            };
            _monkeyCache.RemoveFromCache(keys);
        }

        /// <summary>
        /// Sends only the fields whose Type is in entryTypeIdsWithChanges, with a one-day period
        /// where start and end are both the entry date. An empty id list sends no fields.
        /// </summary>
        public async Task SubmitDayEntry(DayEntryEntity dayEntryEntity, IEnumerable<int> entryTypeIdsWithChanges)
        {
            await _authenticationManager.SetAccessToken(testExpired: false);

            DateTime startDate = dayEntryEntity.EntryDate;
            DateTime endDate = dayEntryEntity.EntryDate;

            IEnumerable<EntryInputItemData> entriesForSubmit = dayEntryEntity.EntryInputItemDataList
                .Where(c => entryTypeIdsWithChanges.Contains(c.Type));

            await SubmitEntries(entriesForSubmit, startDate, endDate);
        }

        /// <summary>
        /// Adds up the days flagged missing across every week of every month returned by the
        /// calendar fetch. The flag only changes which non-past weeks are kept.
        /// </summary>
        public async Task<int> FetchOutstandingHistoryDataCount(bool isCompleteLastWeekData)
        {
            IEnumerable<MissingDataMonthCalendarModel> missingSalesList = await FetchMissingSalesCalendarItemList(isCompleteLastWeekData);
            IEnumerable<MissingDataCalendarWeekModel> allWeeks = missingSalesList.SelectMany(s => s.MissingDataCalendarWeeks);

            return allWeeks.Sum(s => GetCountDaysWithMissingSales(s));
        }

        public async Task<IEnumerable<MissingDataMonthCalendarModel>> FetchMissingSalesCalendarItemList(bool isCompleteLastWeekDayEntryies)
        {
            // Caps the result at 24 months. Only months that yield at least one week count toward
            // the cap; months with none are skipped without counting.
            int recordLimitCount = 24;
            
            await _authenticationManager.SetAccessToken(testExpired: false);
            IEnumerable<MissingSalesResponse> response = await FetchMissingSales();

            List<MissingDataMonthCalendarModel> missingSalesCalendarItemList = new List<MissingDataMonthCalendarModel>();

            // Dates are put in newest-first order, and Distinct on the month/year pairs keeps the
            // order in which each pair first appears. So months are processed from the latest
            // back.
            IOrderedEnumerable<DateTime> allDates = response.Select(r => r.SalesDate.Date)
                .Distinct()
                .OrderByDescending(s => s);

          
            var datesMissingGroupedMonthly = allDates.Select(dt => new 
            { 
               Month = dt.Month, Year = dt.Year 
            }).Distinct().ToArray();

            int recordCounter = 0;
            foreach (var dateGroup in datesMissingGroupedMonthly)
            {
                if (recordCounter == recordLimitCount)
                {
                    break;
                }

                // Every response row in this month is collected, whether or not its day is
                // missing. The participation check compares that row count against the month's day
                // count.
                List<MissingSalesResponse> allMissingDataInMonth = response.Where(r => r.SalesDate.Month == dateGroup.Month &&
                                             r.SalesDate.Year == dateGroup.Year).ToList();

                IEnumerable<MissingDataCalendarWeekModel> weekMissingDataInMonth = 
                    GetWeekMissingDataInMonth(dateGroup.Month, dateGroup.Year, allMissingDataInMonth, isCompleteLastWeekDayEntryies);

                if (weekMissingDataInMonth != null)
                {
                    MissingDataMonthCalendarModel monthGroup = new MissingDataMonthCalendarModel
                    {
                        Month = dateGroup.Month,
                        Year = dateGroup.Year,
                        MissingDataCalendarWeeks = weekMissingDataInMonth.ToList()
                    };

                    missingSalesCalendarItemList.Add(monthGroup);
                    recordCounter++; 
                }
            }
            
            return missingSalesCalendarItemList;
        }

        /// <summary>
        /// Returns the first month, in list order, that has at least one day slot flagged missing,
        /// or null if none does. With the newest-first list this is the most recent such month.
        /// </summary>
        public MissingDataMonthCalendarModel ExtractLatestMissingMonthData(IEnumerable<MissingDataMonthCalendarModel> monthDataList)
        {
            return monthDataList.Where(c => MissingDataMonthHasMissingDayEntry(c))
                .FirstOrDefault();
        }

        public bool MissingDataMonthHasMissingDayEntry(MissingDataMonthCalendarModel missingMonthData)
        {
            return missingMonthData.MissingDataCalendarWeeks.Any(w => HasMissingDayEntryInWeekData(w));
        }

        

        /// <summary>
        /// Picks the first field whose Type is one of the sale-amount ids, or null when the day has
        /// none.
        /// </summary>
        public EntryInputItemData ExtractEntryAmountInputItemData(DayEntryEntity dayEntry)
        {
            IEnumerable<int> entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();

            IEnumerable<EntryInputItemData> entriesSaleAmount =
                dayEntry.EntryInputItemDataList.Where(c => entryDefinitionsIDsForSaleAmount
                .Contains(c.Type));

            return entriesSaleAmount.FirstOrDefault();
        }

        /// <summary>
        /// True when entryDate lies in the week that holds today, or when any day of entryDate's
        /// own week is today or later. So a week that straddles today counts as current even for
        /// its earlier days.
        /// </summary>
        private bool IsInCurrentOrFutureWeekCollectionPeriod(DateTime entryDate, DayOfWeek firstDayOfWeek)
        {
            IEnumerable<DateTime> todaysWeekDates = DateTimeUtil.GetDatesOfWeek(DateTime.Today, firstDayOfWeek);

            bool isToday = todaysWeekDates.Contains(entryDate);

            if (isToday)
            {
                return true;
            }
            IEnumerable<DateTime> entryWeekDates = DateTimeUtil.GetDatesOfWeek(entryDate, firstDayOfWeek);

            foreach (DateTime date in entryWeekDates)
            {
                if (date >= DateTime.Today)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// No rows means not a participant. The current month always passes. Any other month needs
        /// exactly one row per day, except the days of today's week that fall in that month. For
        /// example, a 31-day month with three days in today's week needs 28 rows.
        /// </summary>
        private bool IsParticipantForTheMonth(int month, int year, List<MissingSalesResponse> entriesInMonth)
        {
            if (!entriesInMonth.Any())
                return false;

            bool isCurrentMonth = ((DateTime.Today.Month == month) && (DateTime.Today.Year == year));

            if (!isCurrentMonth)
            {
                var retailerInfo = (DailySalesRetailerEntity)_retailerInfoManager.RetailerInfo;
                // The week check uses today, not the month being tested, so the subtraction only
                // changes months that share days with today's week.
                bool isWeekInCurrentOrFuturePeriod = IsInCurrentOrFutureWeekCollectionPeriod(DateTime.Today, retailerInfo.FirstDayOfWeek);
                int countWeekDaysInCurrentOrFuturePeriod = 0;

                if (isWeekInCurrentOrFuturePeriod)
                {
                    DateTime[] currentWeekPeriodDates = DateTimeUtil.GetDatesOfWeek(DateTime.Today, retailerInfo.FirstDayOfWeek).ToArray();
                    countWeekDaysInCurrentOrFuturePeriod = currentWeekPeriodDates.Where(c => c.Month == month && c.Year == year).Count();
                }

                int countDaysInMonth = DateTime.DaysInMonth(year, month) - countWeekDaysInCurrentOrFuturePeriod;

                if (entriesInMonth.Count() != countDaysInMonth)
                {
                    return false;
                }
            }

            return true;
        }

        private bool WeekDatesContainDayInMonthYear(IEnumerable<DateTime> weekDates, int month, int year)
        {
            return weekDates.Any(c => c.Month == month && c.Year == year);
        }

        /// <summary>
        /// A slot comes back null for a date outside the month, a month with no rows, a
        /// non-participating month, or a date in the current or a future week. Otherwise it holds
        /// the missing flag from the day's status.
        /// </summary>
        private MissingDataItemDayInfo GetDayInfoIfInMonth(DateTime entryDate, 
            int month, 
            int year, 
            List<MissingSalesResponse> entriesInMonth)
        {
            if (entriesInMonth == null || !entriesInMonth.Any())
            {
                return null;
            }

            bool isInMonth = (entryDate.Month == month && entryDate.Year == year);

            if (!isInMonth)
            {
                return null;
            }

            var retailerInfo = (DailySalesRetailerEntity)_retailerInfoManager.RetailerInfo;
            
            bool isInCurrentOrFuturePeriod = IsInCurrentOrFutureWeekCollectionPeriod(entryDate, retailerInfo.FirstDayOfWeek);
            bool isParticipant = IsParticipantForTheMonth(entryDate.Month, entryDate.Year, entriesInMonth.ToList());

            if (!isParticipant || isInCurrentOrFuturePeriod)
            {
                return null;
            }
            else
            {
                HistoryItemDayEntryStatus entryStatus = GetParticipantEntryStatus(entryDate, entriesInMonth);

                return new MissingDataItemDayInfo
                {
                    EntryDate = entryDate,
                    IsParticipant = isParticipant,
                    IsCurrentOrFuture = isInCurrentOrFuturePeriod,                    
                    IsMissing = (entryStatus == HistoryItemDayEntryStatus.Missing)
                };
            }
        }

        private HistoryItemDayEntryStatus GetParticipantEntryStatus(DateTime entryDate, List<MissingSalesResponse> entriesInMonth)
        {
            // Dates match on the calendar day. A day with no row is treated as non-participatory,
            // and a SalesMissing value of 1 wins over IsClosed.
            var entry = entriesInMonth.FirstOrDefault(c => c.SalesDate.Date == entryDate);

            if (entry == null)
            {
                return HistoryItemDayEntryStatus.NonParticipatory;
            }
            else if(entry.SalesMissing == 1)
            {
                return HistoryItemDayEntryStatus.Missing;
            }
            else if (entry.IsClosed)
            {
                return HistoryItemDayEntryStatus.Closed;
            }
            else
            {
                return HistoryItemDayEntryStatus.HasEntry;
            }
        }

        /// <summary>
        /// Walks weeks that start from the week holding the 1st of the month, stepping 7 days at a
        /// time until a week has no day in the month. For example, a month starting on a Wednesday
        /// with Monday weeks gives a first row whose Monday and Tuesday slots are null.
        /// </summary>
        private IEnumerable<MissingDataCalendarWeekModel> GetWeekMissingDataInMonth(int month, int year, List<MissingSalesResponse> entriesInMonth, bool isCompleteLastWeekDayEntryies)
        {
            bool atLeastOneEntry = entriesInMonth != null && entriesInMonth.Any();

            if (!atLeastOneEntry)
            {
                return null;
            }

            List<MissingDataCalendarWeekModel> weeksInMonth = new List<MissingDataCalendarWeekModel>();

            DateTime monthDate = new DateTime(year, month, 1);
            DateTime dt = monthDate;

            DailySalesRetailerEntity retailerInfo = (DailySalesRetailerEntity)_retailerInfoManager.RetailerInfo;
            DateTime[] weekDates = DateTimeUtil.GetDatesOfWeek(dt, retailerInfo.FirstDayOfWeek).ToArray();

            while (WeekDatesContainDayInMonthYear(weekDates, month, year))
            {
                MissingDataCalendarWeekModel weekData = new MissingDataCalendarWeekModel
                {
                    FirstDayInfo = GetDayInfoIfInMonth(weekDates[0], month, year, entriesInMonth),
                    SecondDayInfo = GetDayInfoIfInMonth(weekDates[1], month, year, entriesInMonth),
                    ThirdDayInfo = GetDayInfoIfInMonth(weekDates[2], month, year, entriesInMonth),
                    FourthDayInfo = GetDayInfoIfInMonth(weekDates[3], month, year, entriesInMonth),
                    FifthDayInfo = GetDayInfoIfInMonth(weekDates[4], month, year, entriesInMonth),
                    SixthDayInfo = GetDayInfoIfInMonth(weekDates[5], month, year, entriesInMonth),
                    SeventhDayInfo = GetDayInfoIfInMonth(weekDates[6], month, year, entriesInMonth),
                };

                // Weeks outside the last collection period are kept only when ContainsDayInfo
                // reports a filled slot. Other weeks are kept or dropped for the whole month based
                // on the caller's flag.
                bool isWeekOutsideLastCollectionPeriod = DateTimeUtil.IsOutsideLastCollectionPeriod(weekDates[0], App.RetailerInfo);
                bool shouldAddWeekData = (isWeekOutsideLastCollectionPeriod ? weekData.ContainsDayInfo() : isCompleteLastWeekDayEntryies);

                if (shouldAddWeekData)
                {
                    weeksInMonth.Add(weekData);
                }

                // The week dates always come from dt, so each step moves on by one whole week from
                // the 1st, whatever FirstDayOfWeek is.
                dt = dt.AddDays(7);
                weekDates = DateTimeUtil.GetDatesOfWeek(dt, retailerInfo.FirstDayOfWeek).ToArray();
            }

            // Returns null instead of an empty list, which is how the caller knows to skip the
            // month.
            return weeksInMonth.Any() ? weeksInMonth : null;
        }        

        /// <summary>
        /// Groups the grid rows by the calendar date of StartDate, one entity per date, in the
        /// order dates first appear. For example, 7 dates times 3 field types gives 7 entities of 3
        /// fields each.
        /// </summary>
        private IEnumerable<DayEntryEntity> ExtractDayEntries(IEnumerable<ValueGridResponse> valuesGrid)
        {
            var groupedByDate = valuesGrid.GroupBy(g => g.StartDate.Date).Distinct();

            List<DayEntryEntity> dayEntries = new List<DayEntryEntity>();

            foreach (var groupByDate in groupedByDate)
            {
                // Re-filters the full grid for this date to get the records that make up the day's
                // field list.
                IEnumerable<ValueGridResponse> records = valuesGrid.Where(v => v.StartDate.Date == groupByDate.Key);

                List<EntryInputItemData> entriesData = ExtractEntryData(records);

                DayEntryEntity entry = new DayEntryEntity
                {
                    EntryDate = groupByDate.Key,
                    EntryInputItemDataList = entriesData
                };

                dayEntries.Add(entry);
            }

            return dayEntries;
        }

        /// <summary>
        /// Makes one input item per grid row, copying the label, type id, period dates and
        /// tolerance bounds. The starting value comes from GetEntryDefaultValue in the base class.
        /// </summary>
        private List<EntryInputItemData> ExtractEntryData(IEnumerable<ValueGridResponse> valuesGrid)
        {
            List<EntryInputItemData> entriesData = new List<EntryInputItemData>();

            foreach (ValueGridResponse item in valuesGrid)
            {
                EntryInputItemData entry = new EntryInputItemData()
                {
                    DataType = item.DataType,
                    Title = item.Label,
                    Type = item.AuditTypeId,
                    Value = GetEntryDefaultValue(item),
                    Description = item.Description,
                    StartSalesPeriodDate = item.StartDate,
                    EndSalesPeriodDate = item.EndDate,
                    LowerToleranceValue = item.LowerToleranceValue,
                    UpperToleranceValue = item.UpperToleranceValue,                    
                };

                entriesData.Add(entry);
            }

            return entriesData;
        }

        private async Task<IEnumerable<ValueGridResponse>> FetchValuesGridForSpecificDate(DateTime entryDate)
        {
            await _authenticationManager.SetAccessToken(testExpired: false);
            IEnumerable<ValueGridResponse> valuesGrid = await FetchValuesGrid(entryDate);

            return valuesGrid;
        }

        /// <summary>
        /// Null slots (days outside the month, not taking part, or current or future) are ignored.
        /// Only a filled slot with IsMissing set makes the week count as missing.
        /// </summary>
        private bool HasMissingDayEntryInWeekData(MissingDataCalendarWeekModel weekData)
        {
            List<MissingDataItemDayInfo> weekDatTime = new List<MissingDataItemDayInfo>
            {
                weekData.FirstDayInfo,
                weekData.SecondDayInfo,
                weekData.ThirdDayInfo,
                weekData.FourthDayInfo,
                weekData.FifthDayInfo,
                weekData.SixthDayInfo,
                weekData.SeventhDayInfo
            };

            return weekDatTime.Any(c => c != null && c.IsMissing);
        }       

        /// <summary>
        /// Weeks for which ContainsDayInfo reports nothing count as zero. Otherwise the filled
        /// slots flagged missing are counted, from 0 to 7.
        /// </summary>
        private int GetCountDaysWithMissingSales(MissingDataCalendarWeekModel missingWeekDataModel)
        {
            if (!missingWeekDataModel.ContainsDayInfo())
                return 0;

            var daysInfo = new List<MissingDataItemDayInfo>();
            daysInfo.Add(missingWeekDataModel.FirstDayInfo);
            daysInfo.Add(missingWeekDataModel.SecondDayInfo);
            daysInfo.Add(missingWeekDataModel.ThirdDayInfo);
            daysInfo.Add(missingWeekDataModel.FourthDayInfo);
            daysInfo.Add(missingWeekDataModel.FifthDayInfo);
            daysInfo.Add(missingWeekDataModel.SixthDayInfo);
            daysInfo.Add(missingWeekDataModel.SeventhDayInfo);

            int missingDaysCount = daysInfo.Count(c => c != null && c.IsMissing);
            return missingDaysCount;
        }
    }
}

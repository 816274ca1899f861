/*
 * Turns sales-API responses into a retailer's weekly turnover history and editable week forms, and
 * sends changed values back. Each public method refreshes the access token
 * (FetchOutstandingHistoryDataCount through FetchHistoryItemList) before the base class fetches
 * missing-sales records or a values grid, or submits entries. History records are bucketed by year
 * and BrcWeek, and a values grid becomes a WeekEntryEntity dated by its sale-amount row.
 * RetailerInfo is cast to WeeklySalesRetailerEntity, so a retailer of another type throws
 * InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Cydarex.Utitlities;
using Cydarex.Webservice;
using Xamarin.Forms;

namespace Cydarex.Managers
{
    public class WeeklyEntriesManager : BaseEntriesManager, IWeeklyEntriesManager
    {
        #region - Properties -
        /// <summary>
        /// Years covered, counting back from the year of last week's first day: with that year Y,
        /// GetCoveredYears yields Y, Y-1 and Y-2.
        /// </summary>
        private const int NUM_INCLUSIVE_YEARS = 3;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly IRetailerInfoManager _retailerInfoManager;
        #endregion

        #region - Constructors -
        public WeeklyEntriesManager(IPollyService pollyService, IAuthenticationManager authenticationManager,
            ISalesDataApiWebservice salesDataApiWebservice, IUserInfoManager userInfoManager,
            IRetailerInfoManager retailerInfoManager) : base(pollyService, salesDataApiWebservice, userInfoManager, retailerInfoManager)
        {
            _authenticationManager = authenticationManager;
            _retailerInfoManager = retailerInfoManager;
        }
        #endregion

        #region - Public / Internal -
        /// <summary>
        /// Builds one history item per BrcWeek in each covered year, newest first by StartDate.
        /// Entries are sorted by SalesDate before grouping, so each group's first and last records
        /// give the week's start and end.
        /// </summary>
        public async Task<IEnumerable<WeekEntryHistoryItem>> FetchHistoryItemList()
        {
            await _authenticationManager.SetAccessToken(testExpired: false);
            var historyItemList = new List<WeekEntryHistoryItem>();
            var coveredYears = GetCoveredYears();
            var firstDayOfWeek = ((WeeklySalesRetailerEntity)_retailerInfoManager.RetailerInfo).FirstDayOfWeek;
            var missingSalesresult = await FetchMissingSales();
            var coveredData = missingSalesresult.Where(c => coveredYears.Contains(c.BrcYear));
            foreach (var year in coveredYears)
            {
                var entriesInYear = coveredData.Where(c => c.BrcYear == year)
                    .OrderBy(c => c.SalesDate);

                var groupedByBrcWeek = entriesInYear.GroupBy(g => g.BrcWeek)
                    .Select(h => new { Amount = h.Sum(s => GetDecimalSaleAmount(s.Value)), BrcWeek = h.Key, Start = h.First().SalesDate, End = h.Last().SalesDate })
                    .ToList();

                foreach (var weekEntry in groupedByBrcWeek)
                {
                    var entriesOfWeek = entriesInYear.Where(c => c.BrcWeek == weekEntry.BrcWeek);
                    // Only the week just before the current one can be disabled: any day with
                    // SalesMissing == 1 hides its amount, while older weeks with missing days show
                    // Missing instead.
                    var disableMonthEntry = false;
                    if (IsLastWeekData(entriesOfWeek, firstDayOfWeek))
                        disableMonthEntry = entriesOfWeek.Any(c => c.SalesMissing == 1);
                    var saleAmountDisplayText = disableMonthEntry ? string.Empty : GetAmountDisplayText(entriesOfWeek);
                    var historyItem = new WeekEntryHistoryItem()
                    {
                        StartDate = weekEntry.Start,
                        EndDate = weekEntry.End,
                        Period = weekEntry.Start.ToString("dd-MMM-yy"),
                        AmountDisplayText = saleAmountDisplayText,
                        IsDisabledItem = disableMonthEntry
                    };

                    historyItemList.Add(historyItem);
                }
            }
            // OrderByDescending is deferred, so the sort reruns each time the caller enumerates
            // the result.
            return historyItemList
                       .OrderByDescending(c => c.StartDate);
        }

        /// <summary>
        /// Only inputs whose Type is in idsWithValueChanges are sent; an empty id set passes an
        /// empty sequence to SubmitEntries.
        /// </summary>
        public async Task SubmitTurnoverEntry(WeekEntryEntity weekEntry, IEnumerable<int> idsWithValueChanges)
        {
            await _authenticationManager.SetAccessToken(testExpired: false);
            var startDate = weekEntry.StartDate;
            var endDate = weekEntry.EndDate;
            var entryInputs = weekEntry.EntryInputItemDataList
                .Where(c => idsWithValueChanges.Contains(c.Type));
            await SubmitEntries(entryInputs, startDate, endDate);
        }

        public async Task<WeekEntryEntity> FetchLastSalePeriodWeekEntry()
        {
            await _authenticationManager.SetAccessToken(testExpired: false);
            var valuesGrid = await FetchLastPeriodValuesGrid();
            // An empty grid is reported with the no-sales message before extraction starts.
            if (!valuesGrid.Any())
            {
                throw new Exception(ErrorMessageConstants.MessageNoSalesData);
            }
            var weekEntry = ExtractWeekEntry(valuesGrid);
            return weekEntry;
        }

        /// <summary>
        /// Unlike the last-period fetch there is no empty check here; ExtractWeekEntry throws when
        /// no sale-amount row exists.
        /// </summary>
        public async Task<WeekEntryEntity> FetchWeekEntry(DateTime startDate)
        {
            await _authenticationManager.SetAccessToken(testExpired: false);
            var valuesGrid = await FetchValuesGrid(startDate);
            var weekEntry = ExtractWeekEntry(valuesGrid);
            return weekEntry;
        }

        /// <summary>
        /// Bit-typed entries default to the string false, every other type to an empty string.
        /// </summary>
        private string GetDefaultValueForNull(string dataType)
        {
            if (dataType == EntryTypeDefinitionConstants.BitDataType)
            {
                return "false";
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs the full history fetch, token refresh included, just to count items flagged
        /// IsMissing.
        /// </summary>
        public async Task<int> FetchOutstandingHistoryDataCount()
        {
            var historyData = await FetchHistoryItemList();
            if (historyData == null)
                return 0;
            return historyData.Count(c => c.IsMissing);
        }

        private string GetAmountDisplayText(IEnumerable<Sales.Api.Client._generated.MissingSalesResponse> entriesInWeek)
        {

            // Missing wins over Closed, and only a week with neither shows its parsed sum.
            if (entriesInWeek.Any(c => c.SalesMissing == 1))
                return "Missing";
            else if (entriesInWeek.Any(c => c.IsClosed))
                return "Closed";
            else
            {
                var sumOfAmount = entriesInWeek.Sum(s => GetDecimalSaleAmount(s.Value));
                return sumOfAmount.CultureFormattedAmount();
            }
        }

        /// <summary>
        /// Anchors on the date seven days ago so the years follow the last full week. The earliest
        /// date of that week sets the year: a week from December of Y-1 into January of Y gives
        /// Y-1, Y-2 and Y-3.
        /// </summary>
        private IEnumerable<int> GetCoveredYears()
        {
            var retailerInfo = (WeeklySalesRetailerEntity)_retailerInfoManager.RetailerInfo;
            var today = DateTime.Today.AddDays(-7);
            var datesOfWeek = DateTimeUtil.GetDatesOfWeek(today, retailerInfo.FirstDayOfWeek)
                                          .OrderBy(c => c);
            var firstDayOfWeekYear = datesOfWeek.First().Year;
            var coveredYears = Enumerable.Range(0, NUM_INCLUSIVE_YEARS)
                .Select((y) => firstDayOfWeekYear - y);
            return coveredYears;
        }

        private decimal GetDecimalSaleAmount(string amountString)
        {
            // Null or unparsable values count as zero, adding nothing to a week's sum; parsing
            // uses the current culture.
            return decimal.TryParse(amountString, out var decimalValue) ? decimalValue : decimal.Zero;
        }

        /// <summary>
        /// One input item per grid row in the same order, with Type taken from AuditTypeId.
        /// </summary>
        private List<EntryInputItemData> ExtractEntryData(IEnumerable<Sales.Api.Client._generated.ValueGridResponse> valuesGrid)
        {
            var entryData = new List<EntryInputItemData>();
            foreach (var entry in valuesGrid)
            {
                var entryInputItemData = new EntryInputItemData()
                {
                    DataType = entry.DataType,
                    Title = entry.Label,
                    Type = entry.AuditTypeId,
                    Value = GetEntryDefaultValue(entry),
                    Description = entry.Description,
                    StartSalesPeriodDate = entry.StartDate,
                    EndSalesPeriodDate = entry.EndDate,
                    LowerToleranceValue = entry.LowerToleranceValue,
                    UpperToleranceValue = entry.UpperToleranceValue
                };
                entryData.Add(entryInputItemData);
            }

            return entryData;
        }

        private WeekEntryEntity ExtractWeekEntry(IEnumerable<Sales.Api.Client._generated.ValueGridResponse> valuesGrid)
        {
            var entryData = ExtractEntryData(valuesGrid);
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();
            // The week's dates come from the first row whose AuditTypeId is a sale-amount id; with
            // no such row the method throws.
            var saleItem = valuesGrid.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.AuditTypeId));
            if (saleItem == null)
            {
                throw new Exception(ErrorMessageConstants.MessageNoSalesData);
            }
            var weekEntry = new WeekEntryEntity
            {
                EntryInputItemDataList = entryData,
                StartDate = saleItem.StartDate,
                EndDate = saleItem.EndDate
            };
            return weekEntry;
        }

        /// <summary>
        /// Steps back seven days from the first date GetDatesOfWeek returns for today and looks for
        /// a record on exactly that date. The comparison includes time of day, so a SalesDate with
        /// a time part never matches.
        /// </summary>
        private bool IsLastWeekData(IEnumerable<Sales.Api.Client._generated.MissingSalesResponse> missingSalesOfWeekData,
            DayOfWeek firstDayOfWeek)
        {
            var today = DateTime.Today;
            var datesOfWeek = DateTimeUtil.GetDatesOfWeek(today, firstDayOfWeek);

            var sampleDateFromPrevious = datesOfWeek.First().AddDays(-7);

            return missingSalesOfWeekData.Any(c => c.SalesDate == sampleDateFromPrevious);
        }
        #endregion
    }
}

/*
 * Builds the retailer's monthly turnover data from the sales API. It reads the values grid for one
 * month or for the last period, maps it into a month entry entity, submits changed entries for a
 * month, and builds a multi-year history of month items with display text. Every path that fetches
 * or submits first calls SetAccessToken on the authentication manager before the base class fetch
 * helpers run. The history takes the covered years, keeps missing-sales records from those years
 * dated before the current month, and produces twelve items per year. Current and future months
 * are disabled, and a month counts as participant only when it has as many records as days.
 * FetchOutstandingHistoryDataCount counts the history items whose IsMissing is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Extensions;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Cydarex.Utitlities;
using Cydarex.Webservice;
using Sales.Api.Client._generated;

namespace Cydarex.Managers
{
  public class TurnoverEntriesManager : BaseEntriesManager, ITurnoverEntriesManager
  {
    #region << Fields >>

    /// <summary>
    /// If last month falls in year Y, the covered years are Y, Y-1 and Y-2.
    /// </summary>
    const int NUM_INCLUSIVE_YEARS = 3; // The retailer app will display entry data of n-years of current year
    readonly IAuthenticationManager _authenticationManager;

    #endregion

    #region << Constructors >>

    public TurnoverEntriesManager(IPollyService pollyService, IRetailerInfoManager retailerInfoManager, ISalesDataApiWebservice salesDataApiWebservice, IAuthenticationManager authenticationManager, IUserInfoManager userInfoManager) :
			base(pollyService, salesDataApiWebservice, userInfoManager, retailerInfoManager)
		{
      _authenticationManager = authenticationManager;
		}

    #endregion

    #region << Public Methods >>

    /// <inheritdoc />
    public async Task<TurnoverMonthEntryEntity> FetchTurnoverEntry(int month, int year)
    {
      // The DateTime constructor throws for a month outside 1 to 12, so invalid input fails before
      // any request is made.
      var entryDate = new DateTime ( year, month, 1 );
      var valuesGrid = await FetchValuesGridForSpecificDate(entryDate); 
      // Throws the no-sales-data message if the grid has no sale-amount item.
      var monthEntry = ExtracTurnoverEntryEntity(valuesGrid);
      
      return monthEntry;
    }

    /// <inheritdoc />
    public async Task<int> FetchOutstandingHistoryDataCount()
    {
      IEnumerable<YearEntryHistoryItem> yearEntries = await FetchYearEntries();
      // A null history yields zero outstanding months.
      if (yearEntries == null)
        return 0;

      List<MonthEntryHistoryItem> allMonths = yearEntries.SelectMany(c => c.MonthEntries).ToList();

      // Counts across every year, so with three covered years at most 36 items are checked.
      return allMonths.Count(c => c.IsMissing);
    }

    /// <inheritdoc />
    public async Task<TurnoverMonthEntryEntity> FetchLastMonthTurnoverEntry()
    {
       await _authenticationManager.SetAccessToken();
      IEnumerable<ValueGridResponse> valuesGrid = await FetchLastPeriodValuesGrid();
      // An empty grid is reported as no sales data rather than turned into an empty entry.
      if (!valuesGrid.Any())
      {
        throw new Exception(ErrorMessageConstants.MessageNoSalesData);
      }

      TurnoverMonthEntryEntity lastMonthEntry = ExtracTurnoverEntryEntity(valuesGrid);
      return lastMonthEntry;
    }

		/// <inheritdoc />
		public async Task<IEnumerable<YearEntryHistoryItem>> FetchYearEntries()
		{
			await _authenticationManager.SetAccessToken();

			// Note: It's important to note the response property names of the /getRetailerSalesHistory endpoint
			// -> ie. 'SalesDate' property is actually the start sale date of the entry
			IOrderedEnumerable<int> coveredYears = GetCoveredYears().OrderBy(c => c);
			IEnumerable<MissingSalesResponse> missingSalesresult = await FetchMissingSales();
			IEnumerable<MissingSalesResponse> yearSales = ExtractSalesOfCoveredYears(missingSalesresult, coveredYears);
      var yearEntrySummary = new List<YearEntryHistoryItem>();

      // Years are visited in ascending order, and the list is re-sorted at the end.
      foreach (int year in  coveredYears)
      {
        // Compares by the calendar year of SalesDate, which the endpoint uses as the start of each
        // sales entry.
        List<MissingSalesResponse> entriesInYear = yearSales.Where(c => c.SalesDate.Date.Year == year).ToList();
        List<MonthEntryHistoryItem> allEntriesInMonth = GetMonthEntryHistoryItemListOfYear(entriesInYear, year).ToList();

				var yearEntity = new YearEntryHistoryItem
				{
					Year = year,
					MonthEntries = allEntriesInMonth
				};

        yearEntrySummary.Add(yearEntity);
      }

      // Newest year first, e.g. Y, Y-1, Y-2.
      return yearEntrySummary.OrderByDescending(c => c.Year);
		}

		/// <inheritdoc />
		public async Task SubmitTurnoverEntry(TurnoverMonthEntryEntity entry, IEnumerable<int> entryTypeIdsWithChanges)
		{
			await _authenticationManager.SetAccessToken();

			var startDate = new DateTime(entry.Year, entry.Month, 1);
			// DaysInMonth gives the real last day, e.g. 29 for February in a leap year, so the
			// range covers the whole month.
			var endDate = new DateTime(entry.Year, entry.Month, DateTime.DaysInMonth(entry.Year, entry.Month));

			// audittypeIds
			IEnumerable<EntryEntity> entryInputs = entry.EntryData.Where(c => entryTypeIdsWithChanges.Contains(c.Type));

			// Only entries whose Type is among the changed ids are sent. If none match,
			// SubmitEntries receives an empty sequence.
			await SubmitEntries(entryInputs, startDate, endDate);
		}

    /// <inheritdoc />
    public bool IsMonthSalesDataEntered(TurnoverMonthEntryEntity monthEntryData)
    {
      IEnumerable<int> entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();
      // The first entry whose Type is a sale-amount id decides the result. A month with no such
      // entry is never treated as entered.
      EntryEntity saleAmountEntry = monthEntryData.EntryData.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Type));
      if (saleAmountEntry is null)
        return false;

      // A month counts as entered when the unformatted sale amount parses as a decimal, or, even
      // without a value, when the entry data is closed.
      bool isEnteredOrClosed = decimal.TryParse(saleAmountEntry.Value.UnformattedAmount(), out _) || monthEntryData.EntryData.IsClosed();
      
      return isEnteredOrClosed;
    }
    
    #endregion

    IEnumerable<int> GetCoveredYears()
    {
      var today = new DateTime ( DateTime.Today.Year, DateTime.Today.Month, 1 );
      // For January, one month back lands in December of the previous year, so that year becomes
      // the newest covered year and the current year is left out.
      var yearLastMonth = today.AddMonths(-1).Year; // Note: we need to skip the current month to avoid open sales period

      // Offsets 0, 1 and 2 give Y, Y-1 and Y-2 for the constant's value of 3.
      return Enumerable.Range(0, NUM_INCLUSIVE_YEARS)
                 .Select(y => yearLastMonth - y);
    }

    decimal GetDecimalSaleAmount(string amountString)
    {
      // Null or unparseable amounts count as zero, so a bad value cannot break a sum.
      return decimal.TryParse(amountString, out var total)
        ? total
        : decimal.Zero;
    }

    IEnumerable<MissingSalesResponse> ExtractSalesOfCoveredYears(IEnumerable<MissingSalesResponse> missingSalesresult,  IEnumerable<int> coveredYears)
    {
      var currentEntryDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

      // Keeps records in a covered year dated strictly before the first of the current month, so
      // the open current month never appears.
      IEnumerable<MissingSalesResponse> currYearSales = missingSalesresult.Where(c =>
        coveredYears.Contains(c.SalesDate.Date.Year) && c.SalesDate.Date < currentEntryDate);

      return currYearSales;
    }

    IEnumerable<MonthEntryHistoryItem> GetMonthEntryHistoryItemListOfYear(IEnumerable<MissingSalesResponse> entriesInYear, int year)
    {
      var today = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
      DateTime lastMonthDate = today.AddMonths(-1);

      var monthSummary = entriesInYear.GroupBy(g => g.SalesDate.Month)
          .Select(h => new
          {
            Total = h.Sum(s => GetDecimalSaleAmount(s.Value)),
            Month = h.Key
          }).ToList();

      var allEntriesInMonth = new List<MonthEntryHistoryItem>();
			// Always produces twelve items per year, whether or not records exist for a month.
			for (var month = 1; month <= 12; month++)
			{
        List<MissingSalesResponse> entriesInMonth = entriesInYear.Where ( c => c.SalesDate.Month == month ).ToList();

				decimal total = monthSummary.FirstOrDefault(f => f.Month == month)?.Total
                                ?? decimal.Zero;

       bool isParticipant = IsParticipantForTheMonth ( month, year, entriesInMonth );
       bool isCurrentOrFutureMonth = IsCurrentOrFutureMonth(month, year);
       bool isDisabledItem = false;

       // Only last month can be disabled for missing sales. If any of its records has SalesMissing
       // of 1, it is disabled with empty text. An earlier month in that state shows "Missing"
       // instead, provided it counts as participant.
       if (month == lastMonthDate.Month && year == lastMonthDate.Year)
       {
         isDisabledItem = entriesInMonth.Any(c => c.SalesMissing == 1); // Note: Indicate there's no matching value in the `SalesAudits` table for this date
       }
      
        // Current or future and disabled months get empty text. Participants get their status or
        // total. Every other month shows "N/A".
        string historyItemDisplayText = (isCurrentOrFutureMonth || isDisabledItem) ? string.Empty :
                  isParticipant ? GetDisplayTextForParticipant(entriesInMonth) : "N/A";

       // Current and future months are always disabled, in addition to the last-month
       // missing-sales case above.
       if (isCurrentOrFutureMonth)
        {
          isDisabledItem = true;
        }

        var monthEntity = new MonthEntryHistoryItem
        {
          Month = month,
          Year = year,
          IsDisabledItem = isDisabledItem,
          MonthShortName = DateTimeUtil.GetMonthShortName(month),
          IsParticipantForTheMonth = isParticipant,
          HistoryItemDisplayText = historyItemDisplayText
        };

        allEntriesInMonth.Add(monthEntity);
      }

      return allEntriesInMonth;
    }

    bool IsParticipantForTheMonth(int month, int year, List<MissingSalesResponse> entriesInMonth)
    {
      if (!entriesInMonth.Any()) return false;

      int daysInMonth = DateTime.DaysInMonth ( year, month );
      // Compares the record count with the days in the month. For example, February in a leap year
      // needs 29 records, and 28 records means not a participant.
      if ( entriesInMonth.Count() != daysInMonth )
      {
        return false;
      }

      return true;
    }

		/// <summary>
		/// Get display text based on `entriesInMonth` values
		/// </summary>
    string GetDisplayTextForParticipant(List<MissingSalesResponse> entriesInMonth)
    {
       // "Missing" wins over "Closed" when both flags appear. Only a month with neither flag shows
       // its culture-formatted total.
       if (entriesInMonth.Any(c => c.SalesMissing == 1)) // if one, the values of all the entries in the month is missing
        {
          return "Missing";
        }
        else if (entriesInMonth.Any(c => c.IsClosed))// if one, the values of all the entries in the month is closed sale
        {
          return "Closed";
        }
        else
        {
          decimal overallTotal = entriesInMonth.Sum(s => GetDecimalSaleAmount(s.Value));

          return overallTotal.CultureFormattedAmount();
        }
    }

    async Task<IEnumerable<ValueGridResponse>> FetchValuesGridForSpecificDate(DateTime entryDate)
		{
      await _authenticationManager.SetAccessToken();
      IEnumerable<ValueGridResponse> valuesGrid = await FetchValuesGrid(entryDate);
			return valuesGrid;
		}

    /// <summary>
    /// Apps Business logic: show default value for null: blank string or false for boolean dataTypes
    /// </summary>
    string GetDefaultValueForNull(string dataType)
    {
      // A bit data type defaults to "false", and every other type defaults to an empty string.
      string value = dataType == EntryTypeDefinitionConstants.BitDataType ? "false" : String.Empty;
      return value;
    }

    /// <summary>
    /// Map the ValueGridResponse to EntryEntities used inside the app
    /// </summary>
    List<EntryEntity> ExtractEntryData(IEnumerable<ValueGridResponse> valuesGrid)
  {
      var entrydata = new List<EntryEntity>();

      foreach (var responseItem in valuesGrid)
      {
        // Type takes AuditTypeId, the id that SubmitTurnoverEntry filters on and the sale-amount
        // lookups match against.
        var entryItem = new EntryEntity
        {
          DataType = responseItem.DataType,
          Title = responseItem.Label,
          Type = responseItem.AuditTypeId,
          Value = GetEntryDefaultValue(responseItem),
          Description = responseItem.Description,
          StartSalesPeriodDate = responseItem.StartDate,
          EndSalesPeriodDate = responseItem.EndDate,
          LowerToleranceValue = responseItem.LowerToleranceValue,
          UpperToleranceValue = responseItem.UpperToleranceValue
        };

        entrydata.Add(entryItem);
      }

    return entrydata;
  }

    /// <summary>
    /// This converts the sales API values grid data to a single month turnover entry entity
    /// </summary>
    TurnoverMonthEntryEntity ExtracTurnoverEntryEntity(IEnumerable<ValueGridResponse> valuesGrid) 
    {
      var entryData = ExtractEntryData(valuesGrid);

      IEnumerable<int> entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();
      // The entity's month and year come from the first sale-amount item's StartDate. If there is
      // no such item, the whole conversion fails.
      ValueGridResponse matchingItem = valuesGrid.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.AuditTypeId));
      if (matchingItem is null)
      {
        throw new Exception(ErrorMessageConstants.MessageNoSalesData);
      }

      var monthEntry = new TurnoverMonthEntryEntity
      {
        EntryData = entryData,
        Month = matchingItem.StartDate.Month, // Note: StartDate is in UTC format with its time is always ending with ‘T00:00:00Z’ (ie. "StartDate": "2020-04-30T00:00:00Z")
        Year = matchingItem.StartDate.Year // Note: StartDate is in UTC format with its time is always ending with ‘T00:00:00Z’ (ie. "StartDate": "2020-04-30T00:00:00Z")
      };

      return monthEntry;
    }

   bool IsCurrentOrFutureMonth(int month, int year)
   {
     var startOfEntryMonth = new DateTime(year, month, 1);
     var currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
      // Uses >=, so the current month itself counts as current.
      return startOfEntryMonth.Date >= currentMonth;
   }
  }
}

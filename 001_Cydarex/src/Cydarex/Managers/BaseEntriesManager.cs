/*
 * Turns user-entered sales entries into audit inputs for the sales data API, submits them
 * concurrently with retries, and reads value grids and missing-sales lists for the current
 * retailer. Both submission paths, period entries and per-day entries, build InsertAuditInput
 * objects through ToApiClientInputCollection and then pass them to SubmitAggregrateEntryInputs.
 * That method runs one retried call per input and raises a single CustomAggregateException that
 * names the failed entry types. The read paths wrap each webservice call in the Polly retry
 * service, and the grid reads drop rows whose type id is not a value of EntryTypes. The user email
 * and retailer id are read from the info managers on every call, so those managers must already
 * hold data.
 */
using Sales.Api.Client._generated;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Infrastructure;
using Cydarex.Infrastructure.EntryDefinitions;
using Cydarex.Models;
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Cydarex.Utitlities;
using Cydarex.Webservice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Cydarex.Managers
{
    public class BaseEntriesManager
    {
        private readonly IPollyService _pollyService;
        private readonly ISalesDataApiWebservice _salesDataApiWebservice;
        private readonly IUserInfoManager _userInfoManager;
        private readonly IRetailerInfoManager _retailerInfoManager;
        private List<int> _supportedEntryTypeIds;

        public BaseEntriesManager(IPollyService pollyService,
                                  ISalesDataApiWebservice salesDataApiWebservice,
                                  IUserInfoManager userInfoManager,
                                  IRetailerInfoManager retailerInfoManager)
        {
            _userInfoManager = userInfoManager;
            _retailerInfoManager = retailerInfoManager;
            _pollyService = pollyService;
            _salesDataApiWebservice = salesDataApiWebservice;
            // Built once from every value of the EntryTypes enum. The grid fetches use it as a
            // whitelist, so a row whose AuditTypeId is not one of the enum's values is dropped.
            _supportedEntryTypeIds = Enum.GetValues(typeof(EntryTypes)).Cast<int>().ToList();
        }

        public async Task SubmitEntries(IEnumerable<EntryEntity> entries, DateTime startDate, DateTime endDate)
        {
            var userEmail = _userInfoManager.UserInfo.Email;
            var retailerId = _retailerInfoManager.RetailerInfo.RetailerId;
            var entryInputs = ToApiClientInputCollection(entries, startDate, endDate, userEmail, retailerId);
            await SubmitAggregrateEntryInputs(entryInputs);
        }

        public async Task SubmitDayEntries(IEnumerable<DayEntryEntity> dayEntries)
        {
            var userEmail = _userInfoManager.UserInfo.Email;
            var retailerId = _retailerInfoManager.RetailerInfo.RetailerId;

            List<InsertAuditInput> entryInputs = new List<InsertAuditInput>();
            foreach (var dayEntry in dayEntries)
            {
                // Items with a null or empty value are skipped, so a day with nothing filled in
                // adds no inputs. Each day's inputs use that day as both the start date and the
                // end date.
                var entries = dayEntry.EntryInputItemDataList.Where(c => !string.IsNullOrEmpty(c.Value));
                var startDate = dayEntry.EntryDate;
                var endDate = dayEntry.EntryDate;
                var inputs = ToApiClientInputCollection(entries, startDate, endDate, userEmail, retailerId);
                entryInputs.AddRange(inputs);
            }

            // All days go out as one batch, so a single error summary covers every day.
            await SubmitAggregrateEntryInputs(entryInputs);
        }

        public async Task<IEnumerable<ValueGridResponse>> FetchValuesGrid(DateTime entryDate)
        {
            var retailerId = _retailerInfoManager.RetailerInfo.RetailerId;
            var valuesGrid = await _pollyService.WaitAndRetry(() => _salesDataApiWebservice.GetSalesEntryByDate(retailerId, entryDate));
            return valuesGrid.Where(c => _supportedEntryTypeIds.Contains(c.AuditTypeId));
        }

        public async Task<IEnumerable<MissingSalesResponse>> FetchMissingSales()
        {
            var retailerId = _retailerInfoManager.RetailerInfo.RetailerId;
            return await _pollyService.WaitAndRetry(() => _salesDataApiWebservice.GetMissingSales(retailerId));
        }

        public async Task<IEnumerable<ValueGridResponse>> FetchLastPeriodValuesGrid()
        {
            var retailerId = _retailerInfoManager.RetailerInfo.RetailerId;
            var valuesGrid = await _pollyService.WaitAndRetry(() => _salesDataApiWebservice.GetLastPeriodSalesEntry(retailerId));
            return valuesGrid.Where(c => _supportedEntryTypeIds.Contains(c.AuditTypeId));
        }

        public List<InsertAuditInput> ToApiClientInputCollection(IEnumerable<EntryEntity> entries, DateTime startDate, DateTime endDate, string userEmail, int retailerId)
        {
            var entryInputs = new List<InsertAuditInput>();
            foreach (var entry in entries)
            {
                // An entry whose Type has no matching definition keeps its raw Value unchanged.
                var entryDefinition = EntryTypeDefinitionConstants.EntryDefinitions.FirstOrDefault(f => f.Id == entry.Type);
                var value = entry.Value;
                if (entryDefinition != null)
                {
                    value = entryDefinition.GetUnformattedValue(entry.Value);
                }

                // An empty string is sent as null. A null returned by GetUnformattedValue also
                // stays null.
                if (value == string.Empty)
                    value = null;

                var entryInput = new InsertAuditInput()
                {
                    AuditTypeId = entry.Type,
                    DataSourceId = 1,
                    StartDate = startDate,
                    EndDate = endDate,
                    Value = value, /*will consume local value*/
                    UserEmail = userEmail,
                    RetailerId = retailerId
                };
                entryInputs.Add(entryInput);
            }
            return entryInputs;
        }

        protected string GetEntryDefaultValue(ValueGridResponse valueGrid)
        {
            // A null value falls back to a default chosen by data type. A non-null value is
            // passed, together with its audit type id, through
            // HelperMethodsUtil.GetCultureformattedValue.
            var valueToReturn = (valueGrid.Value == null) ? GetDefaultValueForNull(valueGrid.DataType) :
            HelperMethodsUtil.GetCultureformattedValue(valueGrid.Value, valueGrid.AuditTypeId);
            return valueToReturn;
        }

        private string GetDefaultValueForNull(string dataType)
        {
            // Bit-typed entries default to "false"; every other data type gets an empty string.
            if (dataType == EntryTypeDefinitionConstants.BitDataType)
            {
                return "false";
            }
            return string.Empty;
        }

        private string GetSummaryInfo(AggregateTaskResult result)
        {
            // A null result or a blank error message is reported as Success.
            return string.IsNullOrWhiteSpace(result?.ErrorMessage) ?
                          "Success" :
                          result.ErrorMessage;
        }

        private async Task SubmitAggregrateEntryInputs(IEnumerable<InsertAuditInput> entryInputs)
        {
            var userEmail = _userInfoManager.UserInfo.Email;
            var retailerId = _retailerInfoManager.RetailerInfo.RetailerId;
            var aggregateTasks = new List<AggregateTask<bool>>();

            foreach (var input in entryInputs)
            {
                // The entry type name becomes the identifier that labels this input in the error
                // summary.
                string taskId = HelperMethodsUtil.GetEntryTypeName(input.AuditTypeId);
                Task<bool> task = _pollyService.WaitAndRetry(async () => await _salesDataApiWebservice.SubmitEntryInput(input));
                AggregateTask<bool> aggregateTask = new AggregateTask<bool>(task, taskId);
                aggregateTasks.Add(aggregateTask);
            }

            var tasks = aggregateTasks.Select(t => t.ExecuteTask());
            // Task.WhenAll waits for every ExecuteTask call to finish before any result is
            // checked.
            AggregateTaskResult[] taskResults = await Task.WhenAll(tasks);

            if (taskResults != null && taskResults.HasError())
            {
                // Only results that carry an error message go into the summary, one line per
                // failed input in the form "identifier: message".
                var withErrors = taskResults.Where(c => !string.IsNullOrWhiteSpace(c.ErrorMessage));
                var summary = withErrors.Select(c => $"{c.Identifier}: {GetSummaryInfo(c)}");
                throw new CustomAggregateException(summary);
            }
        }
    }
}

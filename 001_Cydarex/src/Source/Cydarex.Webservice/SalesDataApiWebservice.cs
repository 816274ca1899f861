/*
 * Wraps calls on an ISalesAPIClient for retailer info, value grids, missing sales and sales
 * submission. Each public method obtains a task from the client and passes it to an
 * ExecuteApiRequest overload, which awaits it and sends any exception to HandleError. HandleError
 * turns an ApiException with status 401 into UnAuthorizedException and any other ApiException into
 * ApiClientException, and it rethrows every other exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sales.Api.Client._generated;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Services;
using Cydarex.Webservice.Contracts;
using Newtonsoft.Json;

namespace Cydarex.Webservice
{
    public class SalesDataApiWebservice : ISalesDataApiWebservice
    {
        readonly IMonkeyCacheWrapper _monkeyCache;
        readonly ISalesAPIClient _salesAPIClient;
        static int ctr;

        public SalesDataApiWebservice(ISalesAPIClient salesAPIClient, IMonkeyCacheWrapper monkeyCache)
        {
            _monkeyCache = monkeyCache;
            _salesAPIClient = salesAPIClient;
        }

        public async Task<RetailerInformationResponse> GetRetailerInfo(Guid retailerGuid)
        {
            RetailerInformationResponse result = await ExecuteApiRequest(_salesAPIClient.RetailerInfoAsync(retailerGuid));
            return result;
        }

        /// <summary>
        /// Calls ValuesGridAsync with no date, whereas GetSalesEntryByDate passes the given date
        /// through GetValuesGrid.
        /// </summary>
        public Task<ICollection<ValueGridResponse>> GetLastPeriodSalesEntry(int retailerId)
        {

            Task<ICollection<ValueGridResponse>> task = _salesAPIClient.ValuesGridAsync(retailerId);
            return ExecuteApiRequest(task);
        }

        public async Task<ICollection<ValueGridResponse>> GetSalesEntryByDate(int retailerId, DateTime dateInPeriod)
        {
            var result = await GetValuesGrid(retailerId, dateInPeriod);
            return result;
        }

        public async Task<ICollection<MissingSalesResponse>> GetMissingSales(int retailerId)
        {
            var task = _salesAPIClient.MissingSalesAsync(retailerId);
            ICollection<MissingSalesResponse> result = await ExecuteApiRequest(task);
            return result;
        }

        public async Task<bool> SubmitEntryInput(InsertAuditInput input)
        {
            var task = _salesAPIClient.SalesAsync(input);
            await ExecuteApiRequest(task);
            // Returns true once the submission task finishes without error; failures arrive as
            // exceptions from HandleError, never as false.
            return true;
        }

        private async Task<ICollection<ValueGridResponse>> GetValuesGrid(int retailerId, DateTime? entryDate = default )
        {
            Task<ICollection<ValueGridResponse>> task = _salesAPIClient.ValuesGridAsync(retailerId, entryDate);
            return await ExecuteApiRequest(task);
        }

        /// <summary>
        /// Receives a task the client call has already started, so awaiting here only observes its
        /// completion; ConfigureAwait(false) lets the continuation run without the captured
        /// context.
        /// </summary>
        private async Task<TResult> ExecuteApiRequest<TResult>(Task<TResult> task, bool testError = false)
        {
            try
            {
                var t = await task.ConfigureAwait(false);
                return t;
            }
            catch (Exception e)
            {
                HandleError(e);
                // Not reached at run time, since HandleError throws on every path.
                return default;
            }
        }

        private async Task ExecuteApiRequest(Task task, bool testError = false)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        private void HandleError(Exception exception)
        {
            if (exception is ApiException apiException)
            {
                if (apiException.StatusCode == (int)System.Net.HttpStatusCode.Unauthorized)
                {
                    // The message field of the 401 body becomes the exception text, falling back
                    // to "Unauthorized" when the body deserializes to null or lacks that field; a
                    // body that is not valid JSON makes DeserializeObject throw, and that
                    // exception propagates instead.
                    var responseString = apiException.Response;
                    dynamic objError = JsonConvert.DeserializeObject(responseString);
                    string msg = objError?.message ?? "Unauthorized";
                    throw new UnAuthorizedException(msg);
                }

                // Any other API status, for example 500, is placed into the server error format
                // string from Constants.
                throw new ApiClientException(string.Format(Constants.ErrorMessageConstants.MessageServerErrorFormat, apiException.StatusCode));
            }
            throw exception;
        }
    }
}

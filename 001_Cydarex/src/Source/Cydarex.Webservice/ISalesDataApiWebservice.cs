/*
 * Declares the app's calls for retailer data, period values by last period or by date, missing
 * sales, and submitting one value, all as tasks of the Sales API response types.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sales.Api.Client._generated;

namespace Cydarex.Webservice
{
    public interface ISalesDataApiWebservice
    {
        Task<RetailerInformationResponse> GetRetailerInfo(Guid retailerGuid);

        Task<ICollection<ValueGridResponse>> GetLastPeriodSalesEntry(int retailerId);

        Task<ICollection<ValueGridResponse>> GetSalesEntryByDate(int retailerId, DateTime dateInPeriod);

        Task<ICollection<MissingSalesResponse>> GetMissingSales(int retailerId);

        Task<bool> SubmitEntryInput(InsertAuditInput input);
    }
}

using System;

namespace Sales.Api.Client._generated
{
    /// <summary>
    /// Retailer and centre master data (GET RetailerInfo/{retailerGuid}).
    /// </summary>
    public class RetailerInformationResponse
    {
        public int RetailerID { get; set; }

        public string RetailerName { get; set; }

        public string CentreName { get; set; }

        public Guid CentreGUID { get; set; }

        public Guid? RetailerGUID { get; set; }

        /// <summary>
        /// Culture display name with the culture name in brackets, e.g. "English (United Kingdom) [en-GB]".
        /// </summary>
        public string UiCulture { get; set; }

        /// <summary>
        /// The first day of the retailer's week, a DayOfWeek name ("Monday"...).
        /// </summary>
        public string WeekStart { get; set; }

        public bool IsCurrentlyParticipating { get; set; }

        /// <summary>
        /// "Daily Sales", "Turnover - Week", "Turnover - Calendar Month" or "Non-Participatory".
        /// </summary>
        public string SalesCollectionType { get; set; }
    }
}

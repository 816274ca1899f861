using System;

namespace Sales.Api.Client._generated
{
    /// <summary>
    /// One sales value to store (POST Sales).
    /// </summary>
    public class InsertAuditInput
    {
        public int AuditTypeId { get; set; }

        public int DataSourceId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// The unformatted value, null to clear it.
        /// </summary>
        public string Value { get; set; }

        public string UserEmail { get; set; }

        public int RetailerId { get; set; }
    }
}

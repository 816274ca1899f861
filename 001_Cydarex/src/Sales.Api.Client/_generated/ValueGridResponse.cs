using System;

namespace Sales.Api.Client._generated
{
    /// <summary>
    /// One value of a collection period for one audit type (GET ValuesGrid/{retailerId}).
    /// </summary>
    public class ValueGridResponse
    {
        /// <summary>
        /// 1 GrossSales, 2 NetSales, 3 ClickAndCollect, 4 Transactions, 5 Comment, 6 Closed.
        /// </summary>
        public int AuditTypeId { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// "decimal", "int", "varchar" or "bit".
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// The stored value as text, null when nothing was entered.
        /// </summary>
        public string Value { get; set; }

        public string Description { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public decimal LowerToleranceValue { get; set; }

        public decimal UpperToleranceValue { get; set; }
    }
}

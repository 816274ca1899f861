using System;

namespace Sales.Api.Client._generated
{
    /// <summary>
    /// The sales state of one period since the retailer started (GET MissingSales/{retailerId}).
    /// </summary>
    public class MissingSalesResponse
    {
        /// <summary>
        /// The (start) date of the period.
        /// </summary>
        public DateTime SalesDate { get; set; }

        /// <summary>
        /// The sale amount as a decimal text, null when missing.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 1 when the sales of the period are missing.
        /// </summary>
        public int SalesMissing { get; set; }

        public bool IsClosed { get; set; }

        public int BrcYear { get; set; }

        public int BrcWeek { get; set; }
    }
}

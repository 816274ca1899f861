/*
 * A retailer whose CollectionType is always DailyInput, with the day its week starts on.
 */
using System;
using Cydarex.Enums;

namespace Cydarex.Models.Entities
{
    public class DailySalesRetailerEntity : RetailerEntity
    {
        public override SaleCollectionType CollectionType => SaleCollectionType.DailyInput;

        public DayOfWeek FirstDayOfWeek { get; set; }
    }
}

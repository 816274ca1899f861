/*
 * A retailer whose CollectionType is always WeeklyInput, with the day its week starts on.
 */
using System;
using Cydarex.Enums;

namespace Cydarex.Models.Entities
{
    public class WeeklySalesRetailerEntity : RetailerEntity
    {
        public override SaleCollectionType CollectionType => SaleCollectionType.WeeklyInput;

        public DayOfWeek FirstDayOfWeek { get; set; }
    }
}

/*
 * A retailer whose CollectionType is always TempNonDaily.
 */
using Cydarex.Enums;

namespace Cydarex.Models.Entities
{
    public class TemporaryNonDailyRetailerEntity : RetailerEntity
    {
        public override SaleCollectionType CollectionType => SaleCollectionType.TempNonDaily;
    }
}

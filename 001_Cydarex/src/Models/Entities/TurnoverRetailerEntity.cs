/*
 * A retailer whose CollectionType is always MonthlyInput.
 */
using Cydarex.Enums;

namespace Cydarex.Models.Entities
{
    public class TurnoverRetailerEntity : RetailerEntity
    {
        public override SaleCollectionType CollectionType => SaleCollectionType.MonthlyInput;
    }
}

/*
 * A retailer whose CollectionType is always NonParticipant.
 */
using Cydarex.Enums;

namespace Cydarex.Models.Entities
{
    public class NonParticipatoryRetailerEntity : RetailerEntity
    {
        public override SaleCollectionType CollectionType => SaleCollectionType.NonParticipant;
    }
}

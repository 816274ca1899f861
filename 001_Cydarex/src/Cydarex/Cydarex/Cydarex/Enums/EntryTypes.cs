/*
 * Entry kinds numbered 1 to 6, so default 0 matches none.
 */
namespace Cydarex.Enums
{
    public enum EntryTypes
    {
        GrossSales = 1,
        NetSales = 2,
        ClickAndCollect = 3,
        Transactions = 4,
        Comment = 5,
        Closed = 6
    }
}

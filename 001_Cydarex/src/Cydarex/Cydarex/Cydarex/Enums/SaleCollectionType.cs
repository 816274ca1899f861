/*
 * How a retailer's sales are collected: daily, monthly, weekly, or otherwise.
 */
namespace Cydarex.Enums
{
    public enum SaleCollectionType
    {
        DailyInput,
        MonthlyInput,
        WeeklyInput,
        NonParticipant,
        TempNonDaily
    }
}

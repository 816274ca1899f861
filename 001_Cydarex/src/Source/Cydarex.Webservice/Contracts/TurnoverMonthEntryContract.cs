/*
 * A monthly turnover entry: integer month and year, with the sale amount and comment as strings.
 */
namespace Cydarex.Webservice.Contracts
{
    public class TurnoverMonthEntryContract
    {
        public int Month { get; set; }
        public int Year { get; set; }
        public string SaleAmount { get; set; }
        public string Comment { get; set; }
    }
}

/*
 * Holds turnover dashboard figures: a flag for the current month's entry and two counts.
 */
namespace Cydarex.Webservice.Contracts
{
    public class TurnoverDashboardInfoContract
    {
        public bool HasSubmittedCurrentMonthEntry { get; set; }
        public int MissingSalesCount { get; set; }
        public int NewReportCount { get; set; }
    }
}

/*
 * Holds dashboard figures: a week entry status string and two integer counts.
 */
namespace Cydarex.Webservice.Contracts
{
    public class DashboardInfoContract
    {
        public string CurrentWeekEntryStatus { get; set; }
        public int MissingSalesCount { get; set; }
        public int NewReportCount { get; set; }
    }
}

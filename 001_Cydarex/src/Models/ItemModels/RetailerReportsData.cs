/*
 * Describes one retailer report: numeric type and frequency codes, centre and retailer ids, year
 * and period, name, result URL and Key.
 */
namespace Cydarex.Models.ItemModels
{
    public class RetailerReportsData
    {
        public int ReportType { get; set; }
        public int ReportFrequncy { get; set; }
        public string CentreGuid { get; set; }
        public string RetailerGuid { get; set; }
        public int Year { get; set; }
        public int Period { get; set; }
        public string ReportName { get; set; }
        public string ResultUrl { get; set; }
        public string Key { get; set; }
    }
}

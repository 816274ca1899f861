/*
 * Holds one flag per feature the user may view or edit; each is false until set, so a newly
 * created instance grants nothing.
 */
namespace Cydarex.Models.ItemModels
{
    public class UserClaimsData
    {
        public bool CanEditDailySales { get; set; }
        public bool CanEditSalesHistory { get; set; }
        public bool CanViewRetailerReports { get; set; }
        public bool CanViewBenchmarks { get; set; }
        public bool CanViewMessages { get; set; }
        public bool CanViewAnnouncements { get; set; }
        public bool CanViewNotifications { get; set; }
        public bool CanViewEvents { get; set; }
        public bool CanViewStaffCard { get; set; }
        public bool CanViewDiscounts { get; set; }
        public bool CanViewDocuments { get; set; }
    }
}

/*
 * Names of the feature claims the app checks. Each constant's value is spelled the same as its
 * identifier, so nameof on a constant and its value give the same text.
 */
namespace Cydarex.Constants
{
    /// <summary>
    /// Feature claims of the Cognito ID token; a claim's value equals its name.
    /// </summary>
    public static class ClaimsValues
    {
        /// <summary>
        /// Keep each value spelled exactly as its identifier; the rule that a claim's value equals
        /// its name depends on it.
        /// </summary>
        public const string CanEditDailySales = "CanEditDailySales";
        public const string CanEditSalesHistory = "CanEditSalesHistory";
        public const string CanViewAnnouncements = "CanViewAnnouncements";
        public const string CanViewBenchmarks = "CanViewBenchmarks";
        public const string CanViewDiscounts = "CanViewDiscounts";
        public const string CanViewDocuments = "CanViewDocuments";
        public const string CanViewEvents = "CanViewEvents";
        public const string CanViewMessages = "CanViewMessages";
        public const string CanViewRetailerReports = "CanViewRetailerReports";
        public const string CanViewStaffCard = "CanViewStaffCard";
    }
}

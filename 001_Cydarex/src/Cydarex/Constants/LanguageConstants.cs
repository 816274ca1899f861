namespace Cydarex.Constants
{
    /// <summary>
    /// Keys of the localized texts looked up through <c>AppResourceManager.GetLocalizedString</c>.
    /// </summary>
    public static class LanguageConstants
    {
        // Staff card page: title and verification status
        public const string SCStaffCard = "SCStaffCard";
        public const string SCProfile = "SCProfile";
        public const string SCFullyVerified = "SCFullyVerified";
        public const string SCPendingApproval = "SCPendingApproval";
        public const string SCSetupCard = "SCSetupCard";
    }
}

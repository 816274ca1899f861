/*
 * Message key strings, each equal to its own constant name; senders and subscribers that both use
 * these constants agree on the exact text, whereas a hand-typed literal with any spelling
 * difference would be a different key.
 */
namespace Cydarex.Constants
{
    public static class MessagingHubConstants
    {
        public const string ReloadMenuPage = "ReloadMenuPage";
        public const string ReloadHistoricalSalesPage = "ReloadHistoricalSalesPage";
        public const string ReloadChatPage = "ReloadChatPage";
        public const string ReloadDiscountsPage = "ReloadDiscountsPage";
        /// <summary>
        /// The three Recieved keys use this spelling in both name and value; renaming one changes
        /// the key that every subscriber must match.
        /// </summary>
        public const string RecievedSubscriptionChatPage = "RecievedSubscriptionChatPage";
        public const string RecievedSubscriptionEditedChatPage = "RecievedSubscriptionEditedChatPage";
        public const string RecievedSubscriptionDeletedChatPage = "RecievedSubscriptionDeletedChatPage";
        public const string RecievedSubscriptionMessagePage = "RecievedSubscriptionMessagePage";
        public const string AmendmentOfHistorySalesEntry = "AmendmentOfHistorySalesEntry";
        public const string SetOrientationReportsPage = "SetOrientationReportsPage";
        public const string SetOrientationDocumentsLinksPage = "SetOrientationDocumentsLinksPage";
        public const string UpdateOutstandingLastWeekDataCounts = "UpdateOutstandingLastWeekDataCounts";
        public const string SetDiscountFilterPage = "SetDiscountFilterPage";
        /// <summary>
        /// Photo keys: one for cropping and one for profile photo submission.
        /// </summary>
        public const string PhotoCropped = "PhotoCropped";
        public const string ProfilePhotoSubmitted = "ProfilePhotoSubmitted";
    }
}

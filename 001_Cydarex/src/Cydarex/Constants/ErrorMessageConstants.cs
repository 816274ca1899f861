/*
 * Fixed English texts for the user, grouped into dialog titles, messages and inline validation
 * texts. All of them are compile-time constants, so changing one changes every place that shows
 * it. Three of the messages are string.Format patterns whose single {0} is filled by the caller;
 * no other text contains braces. Several messages cover the same failure but suggest a different
 * next step: try again, pull down to refresh, or go back. The validation texts ask for a comment
 * or a reason in specific cases: a closed store, a changed or newly closed past entry, and an
 * amount outside the expected range.
 */
namespace Cydarex.Constants
{
    /// <summary>
    /// Texts shown to the user: dialog titles (Title*), messages (Message*, the *Format ones are string.Format
    /// patterns with one placeholder) and inline validation texts of the entry definitions (Validation*).
    /// </summary>
    public static class ErrorMessageConstants
    {
        #region Titles

        /// <summary>
        /// A title is only a heading; the matching detail comes from one of the messages below.
        /// </summary>
        public const string TitleApiRequest = "Request Failed";
        public const string TitleDefaultPopupMessage = "Error Details";
        public const string TitleUnauthenticated = "Session Expired";

        #endregion

        #region Messages

        /// <summary>
        /// Rejects text that is not a usable amount, unlike MessageEntryRequired, which is for an
        /// empty value.
        /// </summary>
        public const string MessageEntryInvalidAmount = "Please enter a valid amount.";
        public const string MessageEntryRequired = "Please enter a value.";
        public const string MessageGenericError = "Something went wrong. Please try again.";
        /// <summary>
        /// Its wording fits screens refreshed with a pull-down gesture, while
        /// MessageGenericRetryAgain sends the user back a screen instead.
        /// </summary>
        public const string MessageGenericPullRetry = "Something went wrong. Pull down to try again.";
        public const string MessageGenericRetryAgain = "Something went wrong. Please go back and try again.";
        public const string MessageGettingThingsReady = "Getting things ready...";
        public const string MessageIncompleteRetailerInfo = "The retailer information is incomplete. Please contact the helpdesk.";
        public const string MessageInvalidCredentials = "The email or password is incorrect.";
        public const string MessageNewPasswordReuired = "A new password is required.";
        public const string MessageNoInternetConnectivity = "There is no internet connection. Please check your connection and try again.";
        /// <summary>
        /// A shorter text that warns the shown data may be stale instead of asking the user to try
        /// again.
        /// </summary>
        public const string MessageNoInternetConnectivityForPages = "No internet connection. Some information may be out of date.";
        public const string MessageNoSalesData = "There is no sales data for this period.";
        public const string MessageNonParticipatingToEnterSales = "Your store is not currently taking part in sales collection.";
        public const string MessagePhotoAlreadySubmitted = "Your photo has already been submitted and is waiting for approval.";
        /// <summary>
        /// For example string.Format(MessageResourceAccessFailedFormat, "report.pdf") gives "The
        /// resource 'report.pdf' could not be found."
        /// </summary>
        public const string MessageResourceAccessFailedFormat = "The resource '{0}' could not be found.";
        /// <summary>
        /// The placeholder takes whatever text the caller passes, such as a formatted limit
        /// "1,234.50", giving "The amount cannot be more than 1,234.50."
        /// </summary>
        public const string MessageSaleAmountLimitExceededFormat = "The amount cannot be more than {0}.";
        public const string MessageSalesAccessForOtherThanDailyCollectionType = "Sales entry in the app is only available to retailers with the 'Daily Sales' collection type.";
        /// <summary>
        /// With a status code of 500 this reads "The server could not process the request (status
        /// code 500). Please try again."
        /// </summary>
        public const string MessageServerErrorFormat = "The server could not process the request (status code {0}). Please try again.";
        /// <summary>
        /// A literal brace added to a *Format text must be doubled ({{ or }}), or string.Format
        /// throws a FormatException.
        /// </summary>
        public const string MessageSpecialCharacterNotAllowed = "Special characters are not allowed.";
        public const string MessageUnauthenticated = "Your session has expired. Please sign in again.";
        public const string MessageUserHaveNoRetailerGuid = "Your account is not linked to a retailer. Please contact the helpdesk.";

        #endregion

        #region Validation

        /// <summary>
        /// For an entry of the current period marked closed; the texts below that mention a
        /// historical entry are for past periods.
        /// </summary>
        public const string ValidationCommentEntryIsClosed = "Please enter a comment saying why the store was closed.";
        public const string ValidationCommentHistoricalEntryChanged = "Please enter a comment saying why the sales amount was changed.";
        public const string ValidationCommentHistoricalEntryIsClosed = "Please enter a comment saying why the store is now marked as closed.";
        public const string ValidationCommentHistoricalEntryOutTolerance = "The amount is outside the expected range. Please enter a comment saying why it was changed.";
        /// <summary>
        /// Says "select or enter" because, for the last period, a reason can be picked from
        /// AppConstants.OutOfToleranceReasonOptions or typed in.
        /// </summary>
        public const string ValidationCommentLastPeriodEntryOutTolerance = "The amount is outside the expected range. Please select or enter a reason.";

        #endregion
    }
}

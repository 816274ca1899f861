/*
 * Contract for app navigation in three kinds: Set...AsMainPage members replace the root page,
 * PushTo... members open a page or dialog and mostly take a typed parameter object, and PopPage,
 * PopToRootPage and DismissPopupDialog go back. The main-page setters are synchronous, while every
 * push, pop and dismiss returns a Task that callers can await.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using Cydarex.Models.Parameters;

namespace Cydarex.Services
{
    /// <summary>
    /// Common navigation service for entire app
    /// </summary>
    public interface INavigationService
    {
        void SetPerformMenuPageAsMainPage();

        void SetTurnoverMenuPageAsMainPage();

        void SetResetPasswordPageAsMainPage();

        void SetLoginLauncherPageAsMainPage();

        void SetTempPageAsMainPage();

        void SetMenuHomePageAsMainPage();

        /// <summary>
        /// The only main-page setter that takes a parameter.
        /// </summary>
        void SetInitErrorPageAsMainPage(InitErrorPageParam param);

        Task DismissPopupDialog();

        Task PushToSuccessDialog(SuccessDialogParam param);

        /// <summary>
        /// The four PushToEntryPage overloads are chosen at compile time by the argument's static
        /// type, so callers must pass the specific param class; an object or base-typed variable
        /// will not pick the intended overload.
        /// </summary>
        Task PushToEntryPage(EntryAmendmentPageParam param);
        Task PushToEntryPage(EntryPageParam param);

        Task PushToEntryPage(WeekEntryPageParam param);

        Task PushToEntryPage(TurnoverEntryPageParam param);

        Task PushToThanksPage(ThanksPageParam param);

        Task PushToMissingDailySalesPage();

        Task PushToDocsAndLinksPage();

        Task PushToAnnouncementsPage();

        Task PushToAnnouncementDetailPage(AnnouncementDetailPageParam param);

        Task PushToTurnoverHistoricalSalesPage();

        Task PushToWeeklyEntryHistoricalSalesPage();

        Task PushToQuestionPage(QuestionPageParam param);

        Task PushToStaffCardPage(StaffCardPageParam param);
        Task PushToCreateChatPage();

        Task PushToMessagePage(MessagePageParam param);

        Task PushToChatPage();

        Task PushToRetailerReportsPage();

        Task PushToEventsPage();

        Task PushToEventPage(EventPageParam param);

        Task PushToDiscountsPage();

        Task PushToDiscountPage(DiscountPageParam param);

        Task PushToLoginPage();

        Task PushToResetPasswordPage();

        Task PushToForgotPasswordPage(ForgotPasswordPageParam param);

        Task PushToVideoPage(VideoParam param);

        Task PushToImagePage(ImageParam param);

        Task PushToWebPage(WebPageParam param);

        Task PopPage(int repeatCount = 0);

        Task PopToRootPage();

        Task PushToChangePhotoOptionsDialog(PhotoOptionsDialogParam param);

        Task PushToPopupDialog(PopupDialogParam param);

        Task PushToInfoPopupDialog(InfoPopupDialogParam param);

        /// <summary>
        /// Takes the info text directly rather than a parameter object.
        /// </summary>
        Task PushToInfoPopup(string info);

        /// <summary>
        /// Two image dialog forms: one from a URL string, one from an already built ImageSource.
        /// </summary>
        Task PushToImageUrlDialog(string imageUrl);

        Task PushToImageSourceDialog(ImageSource imageSource);

        Task PushToBenchmarksPage();

        Task PushToPhotoCroppingPage(PhotoCroppingPageParam param);

        Task PushToImageRotationPage(ImageRotationPageParam param);

        Task PushToWebViewPopupDialog(DocumentWebViewDialogParam param);

        Task PushToDocumentForConsentDialog(DocumentForConsentDialogParam param);
    }
}

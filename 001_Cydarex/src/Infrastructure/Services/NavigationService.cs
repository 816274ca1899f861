/*
 * Sets the app's main page, pushes pages onto it and shows popup dialogs. Pages are built by the
 * page factory together with their view models. Main pages are set on the main thread inside a new
 * `NavigationPage`, and any open popups are cleared first. All pushes and pops then act on the
 * navigation of `App.CurrentMainPage`, so a main page must be set before any push. Dialogs are
 * resolved from the Ninject service, and their properties are filled from the parameter objects.
 * Each dialog takes its binding context from the page on top of the navigation stack.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.Models.Parameters;
using Cydarex.Views.Pages;
using Cydarex.Views.Pages.Daily;
using Cydarex.Views.Pages.PopupPages;
using Cydarex.Views.Pages.Weekly;
using Cydarex.Infrastructure.IOC;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Cydarex.Services
{
    /// <summary>
    /// Common navigation service for entire app: pages come from the page factory with their view models,
    /// main pages sit in a navigation page, dialogs go on the popup stack
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly IPageFactory _pageFactory;
        private readonly INinjectService _ninjectService;

        public NavigationService(IPageFactory pageFactory, INinjectService ninjectService)
        {
            _pageFactory = pageFactory;
            _ninjectService = ninjectService;
        }

        #region Main pages

        public void SetPerformMenuPageAsMainPage() => SetMainPage<WeeklyMenuPage>();

        public void SetTurnoverMenuPageAsMainPage() => SetMainPage<TurnoverMenuPage>();

        public void SetResetPasswordPageAsMainPage() => SetMainPage<ResetPasswordPage>();

        public void SetLoginLauncherPageAsMainPage() => SetMainPage<LoginLauncherPage>();

        /// <summary>
        /// Unlike the other main pages, the temp page is set as it comes from the factory. It is
        /// not wrapped in a `NavigationPage`, and open popups are not cleared.
        /// </summary>
        public void SetTempPageAsMainPage() => Device.BeginInvokeOnMainThread(() => App.SetMainPage(_pageFactory.GetInitialTempPage()));

        public void SetMenuHomePageAsMainPage() => SetMainPage<MenuHomePage>();

        public void SetInitErrorPageAsMainPage(InitErrorPageParam param)
        {
            // The error page takes a parameter, so it goes through the factory's
            // type-and-parameter overload instead of the generic one.
            Device.BeginInvokeOnMainThread(async () => ShowAsMainPage(await _pageFactory.GetPageWithViewModel(typeof(InitErrorPage), param)));
        }

        /// <summary>
        /// The main page changes on the main thread, whichever thread asks (e.g. a sign-out after a background load)
        /// </summary>
        private void SetMainPage<TPage>()
        {
            // The page is built inside the dispatched lambda, so this method returns before the
            // new main page exists, and callers cannot await it.
            Device.BeginInvokeOnMainThread(async () => ShowAsMainPage(await _pageFactory.GetPageWithViewModel<TPage>()));
        }

        private void ShowAsMainPage(Page page)
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                // `PopAllAsync` is not awaited, so the main page below is replaced while the
                // popups are still being removed.
                PopupNavigation.Instance.PopAllAsync();
            }

            // The new `NavigationPage` gives the pushes below a stack to work on; pages pushed on
            // the previous main page are dropped with it.
            App.SetMainPage(new NavigationPage(page));
        }

        #endregion

        #region Pages

        /// <summary>
        /// The four entry-page overloads are chosen by parameter type. Each parameter type maps to
        /// its own page: daily amendment, daily, weekly or turnover.
        /// </summary>
        public Task PushToEntryPage(EntryAmendmentPageParam param) => PushPage(typeof(DailyAmendmentEntryPage), param);

        public Task PushToEntryPage(EntryPageParam param) => PushPage(typeof(DailyEntryPage), param);

        public Task PushToEntryPage(WeekEntryPageParam param) => PushPage(typeof(WeeklyEntryPage), param);

        public Task PushToEntryPage(TurnoverEntryPageParam param) => PushPage(typeof(TurnoverEntryPage), param);

        public Task PushToThanksPage(ThanksPageParam param) => PushPage(typeof(ThanksPage), param);

        /// <summary>
        /// Pages without a parameter use the generic `PushPage`. The factory builds them with no
        /// input.
        /// </summary>
        public Task PushToMissingDailySalesPage() => PushPage<DailyMissingSalesPage>();

        public Task PushToDocsAndLinksPage() => PushPage<DocumentsLinksPage>();

        public Task PushToAnnouncementsPage() => PushPage<AnnouncementListPage>();

        public Task PushToAnnouncementDetailPage(AnnouncementDetailPageParam param) => PushPage(typeof(AnnouncementDetailPage), param);

        public Task PushToTurnoverHistoricalSalesPage() => PushPage<TurnoverHistoricalSalesPage>();

        public Task PushToWeeklyEntryHistoricalSalesPage() => PushPage<WeeklyHistoricalSalesPage>();

        public Task PushToQuestionPage(QuestionPageParam param) => PushPage(typeof(QuestionPage), param);

        public Task PushToStaffCardPage(StaffCardPageParam param) => PushPage(typeof(StaffCardPage), param);

        public Task PushToCreateChatPage() => PushPage<CreateChatPage>();

        public Task PushToMessagePage(MessagePageParam param) => PushPage(typeof(MessagePage), param);

        public Task PushToChatPage() => PushPage<ChatPage>();

        public Task PushToRetailerReportsPage() => PushPage<ReportsPage>();

        public Task PushToEventsPage() => PushPage<EventsPage>();

        public Task PushToEventPage(EventPageParam param) => PushPage(typeof(EventPage), param);

        public Task PushToDiscountsPage() => PushPage<DiscountsPage>();

        public Task PushToDiscountPage(DiscountPageParam param) => PushPage(typeof(DiscountPage), param);

        public Task PushToLoginPage() => PushPage<LoginPage>();

        public Task PushToResetPasswordPage() => PushPage<ResetPasswordPage>();

        public Task PushToForgotPasswordPage(ForgotPasswordPageParam param) => PushPage(typeof(ForgotPasswordPage), param);

        public Task PushToVideoPage(VideoParam param) => PushPage(typeof(VideoPage), param);

        public Task PushToImagePage(ImageParam param) => PushPage(typeof(ImagePage), param);

        public Task PushToWebPage(WebPageParam param) => PushPage(typeof(WebPage), param);

        public Task PushToBenchmarksPage() => PushPage<FootfallSummaryPage>();

        public Task PushToPhotoCroppingPage(PhotoCroppingPageParam param) => PushPage(typeof(PhotoCroppingPage), param);

        public Task PushToImageRotationPage(ImageRotationPageParam param) => PushPage(typeof(ImageRotationPage), param);

        /// <summary>
        /// Pops the top page, and as many more as repeatCount says
        /// </summary>
        public async Task PopPage(int repeatCount = 0)
        {
            // The loop makes up to repeatCount + 1 pops but never removes the root. For example,
            // repeatCount 2 on a stack of three pages pops twice and stops with one page left. A
            // negative repeatCount pops nothing.
            var navigation = App.CurrentMainPage.Navigation;
            for (int i = 0; i <= repeatCount && navigation.NavigationStack.Count > 1; i++)
            {
                await navigation.PopAsync();
            }
        }

        public Task PopToRootPage() => App.CurrentMainPage.Navigation.PopToRootAsync();

        private async Task PushPage<TPage>()
        {
            // The page and its view model are fully built by the factory before the push starts.
            await App.CurrentMainPage.Navigation.PushAsync(await _pageFactory.GetPageWithViewModel<TPage>());
        }

        private async Task PushPage<TParam>(Type pageType, TParam param)
        {
            await App.CurrentMainPage.Navigation.PushAsync(await _pageFactory.GetPageWithViewModel(pageType, param));
        }

        #endregion

        #region Popups

        public async Task DismissPopupDialog()
        {
            // Does nothing when no popup is open; otherwise only the top popup is removed.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }

        public Task PushToSuccessDialog(SuccessDialogParam param)
        {
            // Each dialog is resolved from the Ninject kernel on every call, and its header,
            // content, dismiss text and command are copied from the parameter before it is shown.
            var dialog = _ninjectService.Get<SuccessDialog>();
            dialog.HeaderText = param.HeaderText;
            dialog.ContentText = param.ContentText;
            dialog.DismissText = param.DismissText;
            dialog.DismissCommand = param.DismissCommand;
            return PushPopup(dialog);
        }

        public Task PushToChangePhotoOptionsDialog(PhotoOptionsDialogParam param)
        {
            var dialog = _ninjectService.Get<ChangePhotoOptionsDialog>();
            dialog.ChoiceSelectCommand = param.SelectCommand;
            return PushPopup(dialog);
        }

        public Task PushToPopupDialog(PopupDialogParam param)
        {
            var dialog = _ninjectService.Get<PopupDialog>();
            dialog.Title = param.Title;
            dialog.Messages = param.Messages;
            return PushPopup(dialog);
        }

        public Task PushToInfoPopupDialog(InfoPopupDialogParam param)
        {
            var dialog = _ninjectService.Get<InfoPopupDialog>();
            dialog.Info = param;
            return PushPopup(dialog);
        }

        public Task PushToInfoPopup(string info)
        {
            var dialog = _ninjectService.Get<InfoPopupPage>();
            dialog.Info = info;
            return PushPopup(dialog);
        }

        /// <summary>
        /// `new Uri` throws for a null string, or for a string that is not an absolute URI, before
        /// any dialog is created.
        /// </summary>
        public Task PushToImageUrlDialog(string imageUrl) => PushToImageSourceDialog(ImageSource.FromUri(new Uri(imageUrl)));

        public Task PushToImageSourceDialog(ImageSource imageSource)
        {
            var dialog = _ninjectService.Get<ImageDialog>();
            dialog.ImageSource = imageSource;
            return PushPopup(dialog);
        }

        public Task PushToWebViewPopupDialog(DocumentWebViewDialogParam param)
        {
            var dialog = _ninjectService.Get<DocumentWebViewDialog>();
            dialog.Url = param.Url;
            return PushPopup(dialog);
        }

        public Task PushToDocumentForConsentDialog(DocumentForConsentDialogParam param)
        {
            var dialog = _ninjectService.Get<DocumentForConsentDialog>();
            dialog.DocumentInfo = param.DocumentInfo;
            dialog.OpenDocCommand = param.OpenDocCommand;
            dialog.ContinueCommand = param.ContinueCommand;
            return PushPopup(dialog);
        }

        /// <summary>
        /// Shows the dialog over the current page, whose view model serves the dialog's common commands (dismiss, helpdesk)
        /// </summary>
        private Task PushPopup(PopupPage dialog)
        {
            // Without a current main page, or with an empty stack, the dialog's binding context is
            // null, and its commands bound to the page's view model have no source.
            dialog.BindingContext = App.CurrentMainPage?.Navigation.NavigationStack.LastOrDefault()?.BindingContext;
            // The dialog goes onto the global popup stack, which `DismissPopupDialog` and
            // `ShowAsMainPage` later pop.
            return PopupNavigation.Instance.PushAsync(dialog);
        }

        #endregion
    }
}

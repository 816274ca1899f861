/*
 * Drives the home menu page: it loads retailer details, a claims-based menu grid, last-week daily
 * sales entries with their outstanding counts, staff card media and any document still needing
 * consent, then republishes the computed enable and opacity state for the view. Loading starts
 * from Initialize, the refresh command and the "ReloadMenuPage" message, and always runs on the
 * main thread through LoadProperties. Menu commands post their navigation to the main thread. The
 * consent dialog calls back into DocConsentContinueCommand, which confirms the document and shows
 * the next one until none remain. _lastWeekDayEntries is filled by a load and later read when
 * opening the entry page. Unauthorized failures alert and log out, while other failures are logged
 * and added to the error list.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Managers;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Implements IMessageSubscriber so the messaging hub can deliver the keys subscribed in the
    /// constructor to OnMessageReceived, identified by SubscriberId.
    /// </summary>
    public class MenuHomePageViewModel : PageViewModelBase, IMessageSubscriber
    {
        /// <summary>
        /// Stores the injected services, requests portrait orientation, registers for three message
        /// keys and builds every command. No data is loaded here; that waits for Initialize.
        /// </summary>
        public MenuHomePageViewModel(
            IGraphQLManager graphQLManager,
            IOrientationHandler orientationHandler,
            IFileHandler fileHandler,
            IStaffCardMediaManager staffCardMediaManager,
            IClaimsService claimsService,
            INavigationService navigationService,
            IErrorLogger errorLogger,
            ILocalNotificationService localNotificationService,
            IUserInfoManager userInfoManager,
            IMessagingHub messagingHub,
            IUserLoginService userLoginService,
            IUserDialogs userDialogs,
            IDailyEntriesManager entriesManager)
            : base(navigationService, orientationHandler)
        {
            _graphQLManager = graphQLManager;
            _fileHandler = fileHandler;
            _staffCardMediaManager = staffCardMediaManager;
            _claimsService = claimsService;
            _navigationService = navigationService;
            _localNotificationService = localNotificationService;
            _userInfoManager = userInfoManager;
            _userLoginService = userLoginService;
            _userDialogs = userDialogs;
            _entriesManager = entriesManager;

            RotatePortait();

            // Subscribe to messages received
            messagingHub.Subscribe(this, new List<string>()
            {
                "ReloadMenuPage",
                "UpdateOutstandingLastWeekDataCounts",
                "ProfilePhotoSubmitted",
            });

            // Each navigation command posts its work with BeginInvokeOnMainThread, so Execute
            // returns at once and the navigation runs later on the UI thread. The command
            // therefore never awaits the push itself.
            NavigateToStaffCardPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigateToStaffCardPage();
                });
            });

            NavigateToEntryPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigateToEntryPage();
                });
            });

            NavigateToHistoricalSalesPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigateToSalesHistory();
                });
            });

            NavigateToRetailerReportsPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.PushToRetailerReportsPage();
                });
            });

            NavigateToBenchmarksPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.PushToBenchmarksPage();
                });
            });

            NavigateToChatPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.PushToChatPage();
                });
            });

            NavigateToAnnouncementsPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.PushToAnnouncementsPage();
                });
            });

            // The notifications entry only shows a "coming soon" alert and does not navigate
            // anywhere.
            NavigateToNotificationsPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayComingSoonMessage();
                });
            });

            NavigateToDocsAndLinksPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await OnNavigateToDocsAndLinks();
                });
            });

            NavigateToEventsPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.PushToEventsPage();
                });
            });

            NavigateToDiscountsPageCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.PushToDiscountsPage();
                });
            });

            // Refresh calls LoadProperties, which clears IsRefreshing first so the pull-to-refresh
            // spinner stops. The actual reload continues on the main thread afterwards.
            RefreshPageCommand = new Command(() =>
            {
                LoadProperties();
            });
            // Both commands take the DocumentForConsentEntity as their parameter. They are handed
            // to the consent dialog in ShowConsentConfirmationDialog, which invokes them with the
            // document it shows.
            DocConsentContinueCommand = new Command<DocumentForConsentEntity>(async (docInfo) => await OnDocConsentContinue(docInfo));
            OpenDocCommand = new Command<DocumentForConsentEntity>(async doc => await OpenDocumentsData(doc));
        }

        private readonly IGraphQLManager _graphQLManager;
        private readonly IFileHandler _fileHandler;
        private readonly IStaffCardMediaManager _staffCardMediaManager;
        private readonly IClaimsService _claimsService;
        private readonly INavigationService _navigationService;
        private readonly ILocalNotificationService _localNotificationService;
        private readonly IUserInfoManager _userInfoManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IUserDialogs _userDialogs;
        private readonly IDailyEntriesManager _entriesManager;
        /// <summary>
        /// Set only in LoadProperties when the last-week fetch returns a sequence.
        /// SynchronizeCacheToleranceValues reads it, so it holds server data from the most recent
        /// successful load.
        /// </summary>
        private List<DayEntryEntity> _lastWeekDayEntries;
        /// <summary>
        /// Becomes true when a Docs and Links tap was interrupted by a consent dialog.
        /// OnDocConsentContinue reads it to decide whether to open the docs page once no document
        /// is left to confirm.
        /// </summary>
        private bool _isGoingToDocsAndLinks = false;
        private MenuItemModel _dailySalesMenuItem;
        private MenuItemModel _salesHistoryMenuItem;
        private MenuItemModel _retailerReportsMenuItem;
        private MenuItemModel _benchmarksMenuItem;
        private MenuItemModel _messagesMenuItem;
        private MenuItemModel _announcementsMenuItem;
        private MenuItemModel _staffCardMenuItem;
        private MenuItemModel _docsAndLinksMenuItem;
        private MenuItemModel _eventsMenuItem;
        private MenuItemModel _discountsMenuItem;
        private ProfileVerificationStatus _verificationStatus;
        private bool _isRefreshing;
        private string _centerTitleText;
        private bool _showOutstandingCountsLastWeekData;
        private ImageSource _profileImage;
        private UserClaimsData _userClaims;
        private bool _isCurrentlyParticipating;
        private bool _isCentreCMK;
        private bool _showPageContent;
        private bool _isLastWeekDataCompleted;
        public double _salesEntryMenuButtonOpacity;
        public double _salesHistoryMenuButtonOpacity;
        private bool _showOutstandingCountsHistoricalData;

        /// <summary>
        /// The menu item properties are assigned together in SetFeatureClaims. Each one carries its
        /// grid row and column and whether it is visible, all derived from the user's claims list.
        /// </summary>
        public MenuItemModel DailySalesMenuItem
        {
            get { return _dailySalesMenuItem; }
            set
            {
                SetProperty(ref _dailySalesMenuItem, value);
            }
        }
        public MenuItemModel SalesHistoryMenuItem
        {
            get { return _salesHistoryMenuItem; }
            set
            {
                SetProperty(ref _salesHistoryMenuItem, value);
            }
        }
        public MenuItemModel RetailerReportsMenuItem
        {
            get { return _retailerReportsMenuItem; }
            set
            {
                SetProperty(ref _retailerReportsMenuItem, value);
            }
        }
        public MenuItemModel BenchmarksMenuItem
        {
            get { return _benchmarksMenuItem; }
            set
            {
                SetProperty(ref _benchmarksMenuItem, value);
            }
        }
        public MenuItemModel MessagesMenuItem
        {
            get { return _messagesMenuItem; }
            set
            {
                SetProperty(ref _messagesMenuItem, value);
            }
        }
        public MenuItemModel AnnouncementsMenuItem
        {
            get { return _announcementsMenuItem; }
            set
            {
                SetProperty(ref _announcementsMenuItem, value);
            }
        }
        public MenuItemModel StaffCardMenuItem
        {
            get { return _staffCardMenuItem; }
            set
            {
                SetProperty(ref _staffCardMenuItem, value);
            }
        }
        public MenuItemModel DocsAndLinksMenuItem
        {
            get { return _docsAndLinksMenuItem; }
            set
            {
                SetProperty(ref _docsAndLinksMenuItem, value);
            }
        }
        public MenuItemModel EventsMenuItem
        {
            get { return _eventsMenuItem; }
            set
            {
                SetProperty(ref _eventsMenuItem, value);
            }
        }
        public MenuItemModel DiscountsMenuItem
        {
            get { return _discountsMenuItem; }
            set
            {
                SetProperty(ref _discountsMenuItem, value);
            }
        }

        public ICommand NavigateToStaffCardPageCommand { get; set; }
        public ICommand NavigateToEntryPageCommand { get; set; }
        public ICommand NavigateToHistoricalSalesPageCommand { get; set; }
        public ICommand NavigateToRetailerReportsPageCommand { get; set; }
        public ICommand NavigateToBenchmarksPageCommand { get; set; }
        public ICommand NavigateToAnnouncementsPageCommand { get; set; }
        public ICommand NavigateToChatPageCommand { get; set; }
        public ICommand NavigateToNotificationsPageCommand { get; set; }
        public ICommand NavigateToDocsAndLinksPageCommand { get; set; }
        public ICommand NavigateToEventsPageCommand { get; set; }
        public ICommand NavigateToDiscountsPageCommand { get; set; }
        public ICommand RefreshPageCommand { get; set; }
        public ICommand DocConsentContinueCommand { get; set; }
        public ICommand OpenDocCommand { get; set; }

        public ProfileVerificationStatus VerificationStatus
        {
            get { return _verificationStatus; }
            set
            {
                SetProperty(ref _verificationStatus, value);
            }
        }
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                SetProperty(ref _isRefreshing, value);
            }
        }
        public string CenterTitleText
        {
            get { return _centerTitleText; }
            set
            {
                SetProperty(ref _centerTitleText, value);
            }
        }
        public bool ShowOutstandingCountsLastWeekData
        {
            get { return _showOutstandingCountsLastWeekData; }
            set
            {
                SetProperty(ref _showOutstandingCountsLastWeekData, value);
            }
        }
        public ImageSource ProfileImage
        {
            get { return _profileImage; }
            set
            {
                SetProperty(ref _profileImage, value);
            }
        }
        /// <summary>
        /// Read from App.RetailerInfo on every access, with no change notification of its own. It
        /// returns null when RetailerInfo is null, and the error handlers then substitute "N/A".
        /// </summary>
        public string CentreName
        {
            get
            {
                return App.RetailerInfo?.CentreName;
            }
        }
        public string RetailerName
        {
            get
            {
                return App.RetailerInfo?.RetailerName;
            }
        }
        /// <summary>
        /// A constant subscriber key, equal to the class name, that identifies this instance to the
        /// messaging hub.
        /// </summary>
        public string SubscriberId
        {
            get
            {
                return nameof(MenuHomePageViewModel);
            }
        }
        public UserClaimsData UserClaims
        {
            get { return _userClaims; }
            set
            {
                SetProperty(ref _userClaims, value);
            }
        }
        public bool IsCurrentlyParticipating
        {
            get { return _isCurrentlyParticipating; }
            set
            {
                SetProperty(ref _isCurrentlyParticipating, value);
            }
        }
        public bool IsCentreCMK
        {
            get { return _isCentreCMK; }
            set
            {
                SetProperty(ref _isCentreCMK, value);
            }
        }
        public bool ShowPageContent
        {
            get { return _showPageContent; }
            set
            {
                SetProperty(ref _showPageContent, value);
            }
        }
        /// <summary>
        /// Computed from the base DialogParam, so nothing notifies the view automatically.
        /// LoadProperties raises its change explicitly after loading.
        /// </summary>
        public bool HasError
        {
            get { return DialogParam?.Messages != null && DialogParam.Messages.Any(); }
        }
        public bool IsLastWeekDataCompleted
        {
            get { return _isLastWeekDataCompleted; }
            set
            {
                SetProperty(ref _isLastWeekDataCompleted, value);
            }
        }
        /// <summary>
        /// Recomputed on every read and announced only by explicit OnPropertyChanged calls in
        /// Initialize, OnConnectivityStateChanged and LoadProperties. For example, a participating,
        /// online user with no errors sees it enabled until IsLastWeekDataCompleted becomes true.
        /// </summary>
        public bool IsEnterSalesButtonEnabled
        {
            get
            {
                return !HasError
                        && IsCurrentlyParticipating
                        && !IsNetworkOffline
                        && !IsLastWeekDataCompleted;
            }
        }
        public double SalesEntryMenuButtonOpacity
        {
            get { return _salesEntryMenuButtonOpacity; }
            set
            {
                SetProperty(ref _salesEntryMenuButtonOpacity, value);
            }
        }
        public double SalesHistoryMenuButtonOpacity
        {
            get { return _salesHistoryMenuButtonOpacity; }
            set
            {
                SetProperty(ref _salesHistoryMenuButtonOpacity, value);
            }
        }
        private int _lastWeekDataOutstandingItemCount;
        /// <summary>
        /// Computed from IsBusy and connectivity. This class raises its change notification in
        /// Initialize, OnConnectivityStateChanged and at the end of LoadProperties.
        /// </summary>
        public bool IsPullToRefreshEnabled
        {
            get
            {
                return (!IsBusy && !IsNetworkOffline);
            }
        }
        private int _historyDataOutstandingItemCount;
        /// <summary>
        /// Uses the same checks as IsEnterSalesButtonEnabled, but without the completed-week
        /// condition. Sales history therefore stays reachable after the week's entries are done.
        /// </summary>
        public bool IsHistoricalSalesButtonEnabled
        {
            get
            {
                return !HasError
                        && IsCurrentlyParticipating
                        && !IsNetworkOffline;
            }
        }
        public bool ShowOutstandingCountsHistoricalData
        {
            get { return _showOutstandingCountsHistoricalData; }
            set
            {
                SetProperty(ref _showOutstandingCountsHistoricalData, value);
            }
        }

        public int LastWeekDataOutstandingItemCount
        {
            get { return _lastWeekDataOutstandingItemCount; }
            set
            {
                SetProperty(ref _lastWeekDataOutstandingItemCount, value);
            }
        }

        public int HistoryDataOutstandingItemCount
        {
            get { return _historyDataOutstandingItemCount; }
            set
            {
                SetProperty(ref _historyDataOutstandingItemCount, value);
            }
        }

        /// <summary>
        /// RemoveObsoleteLastWeekDataCache runs before LoadProperties so an out-of-period cache is
        /// gone before any entry navigation. LoadProperties returns before its main-thread work
        /// finishes, so the three notifications here reflect the state before the load. They are
        /// raised again when the load completes.
        /// </summary>
        public override Task Initialize()
        {
            IsRefreshing = false;
            base.Initialize();

            if (App.RetailerInfo.CollectionType == SaleCollectionType.DailyInput)
            {
                RemoveObsoleteLastWeekDataCache();
            }

            LoadProperties();
            OnPropertyChanged(nameof(IsEnterSalesButtonEnabled));
            OnPropertyChanged(nameof(IsHistoricalSalesButtonEnabled));
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the computed enable flags are re-announced here. The opacity values are set only at
        /// the end of LoadProperties.
        /// </summary>
        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            OnPropertyChanged(nameof(IsEnterSalesButtonEnabled));
            OnPropertyChanged(nameof(IsHistoricalSalesButtonEnabled));
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        /// <summary>
        /// Dispatches a hub message to its handler. "ReloadMenuPage" reruns the full load.
        /// "UpdateOutstandingLastWeekDataCounts" only re-reads the count from the entries manager,
        /// with no other reload. "ProfilePhotoSubmitted" reloads the staff card photo and status.
        /// Any other key is ignored.
        /// </summary>
        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            switch(messageKey)
            {
                case "ReloadMenuPage":
                    LoadProperties();
                    break;
                case "UpdateOutstandingLastWeekDataCounts":
                    DisplayOutstandingLastWeekDataCount();
                    break;
                case "ProfilePhotoSubmitted":
                    await ReloadStaffCardMediaData();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checks only the first cached entry's date against the last collection period, on the
        /// basis that the cache holds one period's entries. If that entry falls outside the period,
        /// the whole cache is cleared, and NavigateToEntryPage will later generate a fresh blank
        /// one. An empty cache returns immediately.
        /// </summary>
        private void RemoveObsoleteLastWeekDataCache()
        {
            IEnumerable<DayEntryEntity> cachedDayEntries = _entriesManager.GetCachedLastWeekDayEntries();
            if (!cachedDayEntries.Any()) return;

            DayEntryEntity dayEntry = cachedDayEntries.First();
            bool isOutOfPeriodData = DateTimeUtil.IsOutsideLastCollectionPeriod(dayEntry.EntryDate, App.RetailerInfo);
            if (isOutOfPeriodData)
            {
                _entriesManager.ClearCachedEntries();
            }
        }

        /// <summary>
        /// The badge shows only when the count is positive, the retailer participates and the week
        /// is not complete. For example, a count of 3 on a completed week stays hidden.
        /// </summary>
        private void DisplayOutstandingLastWeekDataCount()
        {
            LastWeekDataOutstandingItemCount = _entriesManager.GetOutstandingLastWeekDataCount();
            ShowOutstandingCountsLastWeekData = LastWeekDataOutstandingItemCount > 0 && IsCurrentlyParticipating && !IsLastWeekDataCompleted;
        }

        /// <summary>
        /// Returns the outstanding history count, or 0 on any failure so the badge hides. Errors
        /// are cleared first so messages from an earlier call do not linger. An unauthorized
        /// response alerts and logs the user out. Any other exception is logged and added to the
        /// error list.
        /// </summary>
        private async Task<int> GetOutstandingHistoryDataCount(bool isCompleteLastWeekEntries)
        {
            try
            {
                ClearErrors();
                int outstandingCount = await _entriesManager.FetchOutstandingHistoryDataCount(isCompleteLastWeekEntries);
                return outstandingCount;
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                // If the user info manager or its UserInfo is null, the null-conditional chain
                // yields null and "N/A" is used. The same fallback pattern appears in every error
                // handler below.
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A",
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }

            return 0;
        }

        /// <summary>
        /// The week-completion flag is passed straight through to the fetch. The history badge
        /// shows only for a count above 0.
        /// </summary>
        private async Task DisplayOutstandingHistoryDataCount(bool isCompleteLastWeekEntries)
        {
            HistoryDataOutstandingItemCount = await GetOutstandingHistoryDataCount(isCompleteLastWeekEntries);
            ShowOutstandingCountsHistoricalData = HistoryDataOutstandingItemCount > 0;
        }

        /// <summary>
        /// A button is dimmed with an opacity of 0.5 when the collection type is not DailyInput
        /// (including when RetailerInfo is null), when there is an error, when the retailer is not
        /// participating, or when the device is offline. Otherwise a completed week also dims it.
        /// For example, DailyInput, online and participating gives 1 while the week is incomplete
        /// and 0.5 once it is complete.
        /// </summary>
        private void SetSalesEntryButtonOpacity()
        {
            bool isNotAllowed = App.RetailerInfo?.CollectionType != SaleCollectionType.DailyInput
                                                    || HasError
                                                    || !IsCurrentlyParticipating
                                                    || IsNetworkOffline;
            if (isNotAllowed)
            {
                SalesEntryMenuButtonOpacity = 0.5;
            }
            else
            {
                SalesEntryMenuButtonOpacity = IsLastWeekDataCompleted ? 0.5 : 1;
            }
        }

        /// <summary>
        /// Applies the same dimming rules as the sales entry button, except that a completed week
        /// does not dim the history button.
        /// </summary>
        private void SetSalesHistoryButtonOpacity()
        {
            bool isNotAllowed = App.RetailerInfo?.CollectionType != SaleCollectionType.DailyInput
                                                    || HasError
                                                    || !IsCurrentlyParticipating
                                                    || IsNetworkOffline;
            SalesHistoryMenuButtonOpacity = isNotAllowed ? 0.5 : 1;
        }

        /// <summary>
        /// Resolves the document's Key to a presigned URL. An empty result means
        /// QueryPresignedUrlData has already recorded the error or handled logout, so nothing
        /// opens.
        /// </summary>
        private async Task OpenDocumentsData(DocumentForConsentEntity docInfo)
        {
            string presignedUrl = await QueryPresignedUrlData(docInfo.Key);
            if (string.IsNullOrEmpty(presignedUrl))
                return;
            // The presigned URL is encoded because it carries its own query string. Without
            // encoding, its & and = characters would split into parameters of the outer viewer
            // request.
            string encodedUrl = HttpUtility.UrlEncode(presignedUrl);
            string pdfUrl = "https://docs.google.com/viewer?url=" + encodedUrl + "&embedded=true";

            // On Android the web view gets the embedding viewer page. On other platforms it loads
            // the presigned URL directly.
            string pdfLink = Device.RuntimePlatform == "Android" ? pdfUrl : presignedUrl;

            DocumentWebViewDialogParam dialogParam = new()
            {
                Url = pdfLink,
            };

            await _navigationService.PushToWebViewPopupDialog(dialogParam);
        }

        /// <summary>
        /// Returns the presigned URL, or an empty string on any failure. A null or empty response
        /// records a generic message, while exceptions are logged or trigger logout. The info
        /// parameter is built up front because two branches use it. IsBusy is reset in finally
        /// whatever the outcome.
        /// </summary>
        private async Task<string> QueryPresignedUrlData(string key)
        {
            InfoPopupDialogParam infoParam = new()
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = CentreName ?? "N/A",
                RetailerName = RetailerName ?? "N/A",
            };
            string presignedUrl = string.Empty;

            try
            {
                IsBusy = true;
                ClearErrors();

                string presignedUrlData = await _graphQLManager.QueryPresignedUrlData(key);

                if (!string.IsNullOrEmpty(presignedUrlData))
                {
                    presignedUrl = presignedUrlData;
                }
                else
                {
                    string errorMessage = "Something went wrong while fetching the reports. Please try again";
                    AddToErrorMessageList(infoParam, new[] { errorMessage });
                }
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
            return presignedUrl;
        }

        /// <summary>
        /// Does nothing while offline, leaving the dialog open. Otherwise it dismisses the current
        /// dialog, confirms consent for its Key, and asks for the next pending document. If there
        /// is one, a new dialog is shown whose continue command re-enters this method, so documents
        /// are confirmed one at a time until the query returns null.
        /// </summary>
        private async Task OnDocConsentContinue(DocumentForConsentEntity docInfo)
        {
            if (IsNetworkOffline) return;

            try
            {
                IsBusy = true;
                DismissPopupDialogCommand?.Execute(null);
                await _graphQLManager.ConfirmDocumentConsent(docInfo.Key);

                DocumentForConsentEntity nextDocInfo = await _graphQLManager.QueryDocumentsRequiringConsent();
                if (nextDocInfo != null)
                {
                    await ShowConsentConfirmationDialog(nextDocInfo);
                }
                else
                {
                    // When the chain ends, the app continues to Docs and Links only if the chain
                    // began from that menu item. A chain started by LoadProperties just ends.
                    if (_isGoingToDocsAndLinks)
                    {
                        await _navigationService.PushToDocsAndLinksPage();
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
                DismissPopupDialogCommand?.Execute(null);
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A",
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
                DismissPopupDialogCommand?.Execute(null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears IsRefreshing before the offline check so the spinner stops even when nothing
        /// loads. While offline, it returns without touching IsBusy or ShowPageContent. Otherwise
        /// the work is posted to the main thread and this method returns before any of it runs.
        /// </summary>
        private void LoadProperties()
        {
            IsRefreshing = false;

            if (IsNetworkOffline) return;
            IsBusy = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Initialize page properties & UI
                    string retailerCultureInfo = App.RetailerInfo?.CultureInfo?.Name;
                    string defaultCultureInfo = "en-GB";
                    // Only an exact "en-GB" culture name gives "Centre News". Any other name, such
                    // as "en-US", gives "Center News".
                    CenterTitleText = retailerCultureInfo.Equals(defaultCultureInfo) ? "Centre News" : "Center News";
                    // The locally cached photo is shown first. The server media loaded later
                    // replaces it only when it carries photo bytes.
                    LoadCachedVerifiedStaffcardPhoto();
                    IsCurrentlyParticipating = App.RetailerInfo.IsCurrentlyParticipating;
                    IsCentreCMK = App.RetailerInfo.IsCentreCMK;

                    // Claims are resolved before the sales data, so the menu grid is laid out even
                    // if a later step throws.
                    await SetFeatureClaims();

                    // Load last week day entries if the collection type is daily sales collection
                    if (App.RetailerInfo.CollectionType == SaleCollectionType.DailyInput)
                    {
                        IEnumerable<DayEntryEntity> dayEntries = await GetLastWeekDayEntries();
                        if (dayEntries != null)
                        {
                            _lastWeekDayEntries = dayEntries.ToList();
                            // The completed flag must be set before the two count calls.
                            // DisplayOutstandingLastWeekDataCount reads it to hide the badge, and
                            // the history fetch receives it as its argument.
                            IsLastWeekDataCompleted = _lastWeekDayEntries.IsCompleteDailySalesEntryForTheWeek();

                            DisplayOutstandingLastWeekDataCount();
                            await DisplayOutstandingHistoryDataCount(IsLastWeekDataCompleted);
                        }
                    }

                    // Load staffcard media data
                    StaffCardDataEntity staffCardMediaData = await _staffCardMediaManager.GetMediaData();
                    LoadStaffCardMediaData(staffCardMediaData);

                    // The consent check runs last, so a pending document's dialog appears after
                    // the menu data has loaded.
                    DocumentForConsentEntity doc = await _graphQLManager.QueryDocumentsRequiringConsent();
                    if (doc != null)
                    {
                        await ShowConsentConfirmationDialog(doc);
                    }
                }
                catch (UnAuthorizedException)
                {
                    await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                    await ProcessUserLogout(_userLoginService);
                }
                catch (Exception ex)
                {
                    InfoPopupDialogParam infoParam = new()
                    {
                        UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                        CentreName = CentreName ?? "N/A",
                        RetailerName = RetailerName ?? "N/A",
                    };

                    LogError(ex);
                    AddToErrorMessageList(infoParam, new[] { ex.Message });
                }
                finally
                {
                    IsBusy = false;
                }

                // These steps run after the try block, so the notifications and opacities include
                // any error added in the catch. The page content is shown even when loading failed
                // partway.
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(IsEnterSalesButtonEnabled));
                OnPropertyChanged(nameof(IsHistoricalSalesButtonEnabled));
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
                SetSalesEntryButtonOpacity();
                SetSalesHistoryButtonOpacity();

                ShowPageContent = true;
            });
        }

        /// <summary>
        /// Sets IsBusy and clears errors before the fetch. The returned sequence may be null, which
        /// LoadProperties checks before using it.
        /// </summary>
        private async Task<IEnumerable<DayEntryEntity>> GetLastWeekDayEntries()
        {
            IsBusy = true;
            ClearErrors();
            IEnumerable<DayEntryEntity> lastWeekEntry = await _entriesManager.FetchLastWeekDayEntries();
            return lastWeekEntry;
        }

        /// <summary>
        /// Passes the currently displayed photo and verification status, plus a fresh
        /// CanViewStaffCard claim check, to the staff card page.
        /// </summary>
        private async Task NavigateToStaffCardPage()
        {
            IsBusy = true;
            StaffCardPageParam param = new()
            {
                ProfileImage = ProfileImage,
                VerificationStatus = VerificationStatus,
                UserHasClaim = await _claimsService.HasClaimOnFeature(ClaimsValues.CanViewStaffCard)
            };

            await _navigationService.PushToStaffCardPage(param);
            IsBusy = false;
        }

        /// <summary>
        /// A non-DailyInput retailer gets an explanatory alert. Otherwise navigation happens only
        /// under the same conditions as IsHistoricalSalesButtonEnabled, and a blocked tap does
        /// nothing silently.
        /// </summary>
        private async Task NavigateToSalesHistory()
        {
            if (App.RetailerInfo.CollectionType != SaleCollectionType.DailyInput)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageSalesAccessForOtherThanDailyCollectionType);
                return;
            }

            bool isAllowed = !HasError
                                && IsCurrentlyParticipating
                                && !IsNetworkOffline;
            if (isAllowed)
            {
                await _navigationService.PushToMissingDailySalesPage();
            }
        }

        /// <summary>
        /// The guards run in a fixed order. An error or offline state returns silently. The wrong
        /// collection type, non-participation and an already completed week each show an alert and
        /// return. IsBusy is reset in finally even after an early return.
        /// </summary>
        private async Task NavigateToEntryPage()
        {
            try
            {
                IsBusy = true;
                ClearErrors();

                // Don't entertain access if has error or internet is offline
                if (HasError || IsNetworkOffline)
                {
                    return;
                }

                if (App.RetailerInfo.CollectionType != SaleCollectionType.DailyInput)
                {
                    await _userDialogs.AlertAsync(ErrorMessageConstants.MessageSalesAccessForOtherThanDailyCollectionType);
                    return;
                }

                if (!IsCurrentlyParticipating)
                {
                    await _userDialogs.AlertAsync("Your retailer is not currently participating.");
                    return;
                }

                if (IsLastWeekDataCompleted)
                {
                    await _userDialogs.AlertAsync("You have already entered sales for this week, if you need to amend a previously entered sales values, please go to the Sales History page.");
                    return;
                }

                // if has cache just use it, otherwise generate it
                IEnumerable<DayEntryEntity> cachedDaySaleEntries = _entriesManager.GetCachedLastWeekDayEntries();

                if (!cachedDaySaleEntries.Any())
                {
                    await _entriesManager.GenerateBlankLastWeekDailyEntriesCache();
                    cachedDaySaleEntries = _entriesManager.GetCachedLastWeekDayEntries();
                }
                else
                {
                    SynchronizeCacheToleranceValues(cachedDaySaleEntries.ToList());
                }

                await ProcessNavigation(cachedDaySaleEntries);
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A",
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the entry page on the first entry that is not completed, passing the whole week.
        /// The two flags ask the entry page to refresh the menu after submitting and the
        /// outstanding count when the user goes back.
        /// </summary>
        private async Task ProcessNavigation(IEnumerable<DayEntryEntity> dayEntriesLastWeek)
        {
            EntryPageParam param = new()
            {
                SelectedDayEntry = GetEarliestNotCompletedEntry(dayEntriesLastWeek),
                DayEntriesOfWeek = dayEntriesLastWeek,
                RefreshMenuOnPostSubmission = true,
                RefreshOutstandingCountOnBack = true
            };

            await _navigationService.PushToEntryPage(param);
        }

        /// <summary>
        /// Takes the first entry, in sequence order, whose status is not Completed. If every entry
        /// is completed, it falls back to the first entry. For example, with Monday completed and
        /// Tuesday partial, Tuesday is selected.
        /// </summary>
        private DayEntryEntity GetEarliestNotCompletedEntry(IEnumerable<DayEntryEntity> daySalesEntries)
        {
            int saleAmountEntryId = daySalesEntries.SaleAmountEntryId();
            IEnumerable<DayEntryEntity> rest = daySalesEntries.Where(entry => entry.GetDayEntryStatus(saleAmountEntryId) != DayIndicatorStatus.Completed);
            return rest.FirstOrDefault() ?? daySalesEntries.First();
        }

        /// <summary>
        /// Matches each cached entry to the server entry with the same EntryDate and copies the
        /// lower and upper tolerance onto the cached entry's amount item. Entries without a server
        /// match, or whose server entry has no amount item, are left unchanged.
        /// </summary>
        private void SynchronizeCacheToleranceValues(List<DayEntryEntity> cachedDayEntries)
        {
            foreach (DayEntryEntity dayEntry in cachedDayEntries)
            {
                DayEntryEntity latestEntry = _lastWeekDayEntries.FirstOrDefault(c => c.EntryDate == dayEntry.EntryDate);
                if (latestEntry != null)
                {
                    EntryInputItemData item1 = _entriesManager.ExtractEntryAmountInputItemData(latestEntry);
                    if (item1 != null)
                    {
                        EntryInputItemData item2 = _entriesManager.ExtractEntryAmountInputItemData(dayEntry);
                        item2.LowerToleranceValue = item1.LowerToleranceValue;
                        item2.UpperToleranceValue = item1.UpperToleranceValue;
                    }
                }
            }
        }

        /// <summary>
        /// Lays the claimed items out in a three-column grid, in the order the claims service
        /// returns them. For example, five claims take positions (0,0), (1,0), (2,0), (0,1) and
        /// (1,1). A claim with no matching property below still takes a slot, leaving a gap.
        /// </summary>
        private async Task SetFeatureClaims()
        {
            // Get claims list
            List<string> claimList = await _claimsService.GetUserClaimsOnMenuItems();

            // Determine the visibility and layout of the items, hide when not found in the claims value
            int col = 0;
            int row = 0;
            List<MenuItemModel> availableItems = new();
            foreach (string claim in claimList)
            {
                MenuItemModel item = new()
                {
                    Claim = claim,
                    Column = col,
                    Row = row,
                    IsVisible = true,
                };
                availableItems.Add(item);

                // Handle columns and rows for the next items
                col++;
                if (col > 2)
                {
                    col = 0;
                    row++;
                }
            }

            // Set the availabe items into relevant displayed item
            DailySalesMenuItem = GetMenuItemModel(ClaimsValues.CanEditDailySales, availableItems);
            SalesHistoryMenuItem = GetMenuItemModel(ClaimsValues.CanEditSalesHistory, availableItems);
            RetailerReportsMenuItem = GetMenuItemModel(ClaimsValues.CanViewRetailerReports, availableItems);
            BenchmarksMenuItem = GetMenuItemModel(ClaimsValues.CanViewBenchmarks, availableItems);
            MessagesMenuItem = GetMenuItemModel(ClaimsValues.CanViewMessages, availableItems);
            AnnouncementsMenuItem = GetMenuItemModel(ClaimsValues.CanViewAnnouncements, availableItems);
            StaffCardMenuItem = GetMenuItemModel(ClaimsValues.CanViewStaffCard, availableItems);
            DocsAndLinksMenuItem = GetMenuItemModel(ClaimsValues.CanViewDocuments, availableItems);
            EventsMenuItem = GetMenuItemModel(ClaimsValues.CanViewEvents, availableItems);
            DiscountsMenuItem = GetMenuItemModel(ClaimsValues.CanViewDiscounts, availableItems);
        }

        /// <summary>
        /// Returns the first item with this claim, so a duplicate claim's later slots go unused. A
        /// missing claim gets a hidden placeholder at row 0, column 0.
        /// </summary>
        private MenuItemModel GetMenuItemModel(string claim, List<MenuItemModel> availableItems)
        {
            MenuItemModel item = availableItems.FirstOrDefault(f => f.Claim == claim);
            if (item == null)
            {
                item = new MenuItemModel();
                item.Claim = claim;
                item.Column = 0;
                item.Row = 0;
                item.IsVisible = false;
            }

            return item;
        }

        /// <summary>
        /// Replaces the image only when photo bytes are present, so the cached photo otherwise
        /// stays. The stream factory builds a new MemoryStream over the same bytes each time the
        /// image source is read.
        /// </summary>
        private void LoadStaffCardMediaData(StaffCardDataEntity data)
        {
            if (data?.PhotoBytes != null && data.PhotoBytes.Length > 0)
            {
                ProfileImage = ImageSource.FromStream(() => new System.IO.MemoryStream(data.PhotoBytes));
            }
            VerificationStatus = data.VerificationStatus;
        }

        /// <summary>
        /// Loads the locally stored verified photo. When no image is returned, the current
        /// ProfileImage is kept.
        /// </summary>
        private void LoadCachedVerifiedStaffcardPhoto()
        {
            string filePath = HelperMethodsUtil.GetFilenameWithPath("sb360_profile_photo_verified.jpg");
            ImageSource cachedPhoto = _fileHandler.GetImageSourceFromFile(filePath);
            if (cachedPhoto != null)
            {
                ProfileImage = cachedPhoto;
            }
        }

        /// <summary>
        /// Repeats the two staff card steps of LoadProperties, cached photo first and then server
        /// media, with the same error handling, for the "ProfilePhotoSubmitted" message.
        /// </summary>
        private async Task ReloadStaffCardMediaData()
        {
            try
            {
                IsBusy = true;
                LoadCachedVerifiedStaffcardPhoto();
                StaffCardDataEntity staffCardMediaData = await _staffCardMediaManager.GetMediaData();
                LoadStaffCardMediaData(staffCardMediaData);
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A",
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task DisplayComingSoonMessage()
        {
            await _userDialogs.AlertAsync("This feature is coming soon.");
        }

        /// <summary>
        /// While offline the tap is ignored. A pending consent document sets the docs flag and
        /// opens the consent chain first. Without one, the docs page opens directly.
        /// </summary>
        private async Task OnNavigateToDocsAndLinks()
        {
            if (IsNetworkOffline) return;
            try
            {
                IsBusy = true;
                DocumentForConsentEntity doc = await _graphQLManager.QueryDocumentsRequiringConsent();
                if (doc != null)
                {
                    _isGoingToDocsAndLinks = true;
                    await ShowConsentConfirmationDialog(doc);
                }
                else
                {
                    await _navigationService.PushToDocsAndLinksPage();
                }
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
                DismissPopupDialogCommand?.Execute(null);
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A",
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
                DismissPopupDialogCommand?.Execute(null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Wires the dialog to this view model's continue and open commands, which is how the
        /// consent chain and document preview call back into OnDocConsentContinue and
        /// OpenDocumentsData.
        /// </summary>
        private Task ShowConsentConfirmationDialog(DocumentForConsentEntity docInfo)
        {
            DocumentForConsentDialogParam param = new()
            {
                DocumentInfo = docInfo,
                ContinueCommand = DocConsentContinueCommand,
                OpenDocCommand = OpenDocCommand,
            };

            return _navigationService.PushToDocumentForConsentDialog(param);
        }
    }
}

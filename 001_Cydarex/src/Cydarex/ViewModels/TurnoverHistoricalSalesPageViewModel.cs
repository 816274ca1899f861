/*
 * Lists a retailer's turnover history grouped by year and opens a month's entry page when a row is
 * tapped. The list loads on initialization, on pull to refresh, and whenever the messaging hub
 * delivers "ReloadHistoricalSalesPage", which the entry page sends after a submit when its refresh
 * flag is set. Each load clears the list, fetches the year entries and sets busy state around the
 * call. An unauthorized error turns into a logout, and any other error is logged and added to the
 * error list. Tapping a month fetches that month's data and pushes the entry page, read-only
 * unless the month is missing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Managers;
using Cydarex.Models;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class TurnoverHistoricalSalesPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        private readonly IUserInfoManager _userInfoManager;
        private readonly IMessagingHub _messagingHub;
        private readonly ITurnoverEntriesManager _entriesManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IErrorLogger _errorLogger;

        public TurnoverHistoricalSalesPageViewModel(IOrientationHandler orientationHandler,
                                                    IUserInfoManager userInfoManager,
                                                    IMessagingHub messagingHub,
                                                    IUserLoginService userLoginService,
                                                    IErrorLogger errorLogger,
                                                    IUserDialogs userDialogs,
                                                    IAuthenticationManager authenticationManager,
                                                    ITurnoverEntriesManager entriesManager,
                                                    INavigationService navigationService) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _messagingHub = messagingHub;
            _userLoginService = userLoginService;
            _errorLogger = errorLogger;
            _userDialogs = userDialogs;
            _authenticationManager = authenticationManager;
            _entriesManager = entriesManager;

            _navigationService = navigationService;
            RotatePortait();

            ItemTappedCommand = new Command<MonthEntryHistoryItem>(async (entity) => await OnItemTapped(entity));
            RefreshPageCommand = new Command(async () => { await LoadProperties(); });
            // Subscribes in the constructor so reload messages reach this instance;
            // OnMessageReceived matches them by key.
            messagingHub.Subscribe(this, "ReloadHistoricalSalesPage");
        }

        public ICommand ItemTappedCommand { get; set; }

        public ICommand RefreshPageCommand { get; set; }

        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Computed from IsBusy and IsNetworkOffline, so it has to be raised when either changes,
        /// as LoadProperties and OnConnectivityStateChanged do.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;

        public string CentreName => App.RetailerInfo?.CentreName;
        public string RetailerName => App.RetailerInfo?.RetailerName;

        private IEnumerable<YearEntryHistoryItem> _yearEntryHistoryItemList = new List<YearEntryHistoryItem>();

        public IEnumerable<YearEntryHistoryItem> YearEntryHistoryItemList
        {
            get => _yearEntryHistoryItemList;
            set => SetProperty(ref _yearEntryHistoryItemList, value);
        }

        /// <summary>
        /// Identifies this view model to the messaging hub; nameof gives the fixed class name.
        /// </summary>
        public string SubscriberId => nameof(TurnoverHistoricalSalesPageViewModel);

        /// <summary>
        /// The work is queued on the main thread and Task.CompletedTask is returned at once, so a
        /// caller awaiting Initialize does not wait for base initialization or the first load.
        /// </summary>
        public override Task Initialize()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();
                await LoadProperties();
            });
            return Task.CompletedTask;
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        private void ClearData()
        {
            YearEntryHistoryItemList = new List<YearEntryHistoryItem>();
        }

        private async Task LoadProperties()
        {
            try
            {
                // The pull-to-refresh indicator is reset as the load starts; IsBusy marks the load
                // from here on.
                IsRefreshing = false;
                IsBusy = true;
                // Clearing before the fetch means the list stays empty if the fetch throws, rather
                // than showing earlier data.
                ClearData();

                YearEntryHistoryItemList = await _entriesManager.FetchYearEntries();

                ClearErrors();
            }
            catch (UnAuthorizedException)
            {
                // An unauthorized response shows the alert first and only then logs the user out.
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                // Built only on failure; email, centre and retailer fall back to "N/A".
                var infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
                // Raised after IsBusy returns to false so pull to refresh is enabled again.
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            }
        }

        private async Task OnItemTapped(MonthEntryHistoryItem entity)
        {
            // Taps are ignored while offline and for months the retailer did not take part in.
            if (IsNetworkOffline) return;

            if (!entity.IsParticipantForTheMonth) return;

            try
            {
                IsBusy = true;

                var paramEntry = await _entriesManager.FetchTurnoverEntry(entity.Month, entity.Year);

                // Both refresh flags are set so a submit from the entry page reloads this list and
                // the menu page; a month that is not missing opens read-only.
                var param = new TurnoverEntryPageParam
                {
                    MonthEntryEntity = paramEntry,
                    RefreshMissingSalesOnPostSubmission = true,
                    RefreshMenuOnPostSubmission = true,
                    IsReadOnlyMode = !entity.IsMissing
                };
                await _navigationService.PushToEntryPage(param);
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                var infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            // Only the reload key triggers a load; any other key is ignored.
            if (messageKey == "ReloadHistoricalSalesPage")
            {
                await LoadProperties();
            }
        }
    }
}

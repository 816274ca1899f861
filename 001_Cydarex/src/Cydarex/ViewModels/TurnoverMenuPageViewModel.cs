/*
 * Drives the monthly turnover menu. On initialisation, on pull-to-refresh and on each
 * "ReloadMenuPage" message, it fetches last month's turnover entry and then the count of
 * outstanding historical items through the turnover entries manager. It then raises change
 * notifications so the bound button and refresh states are re-read. Each fetch sets IsBusy and
 * clears earlier errors. An UnAuthorizedException becomes an alert followed by logout; any other
 * exception is logged and added to the error list that HasError reads. The command handlers run on
 * the main thread and ignore taps while IsBusy is set.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Infrastructure;
using Cydarex.Managers;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using Cydarex.Views;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class TurnoverMenuPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        private const string SALES_ENTRY_LABEL_FORMAT = "{0} Last Month's\nSales Data";

        private readonly ITurnoverEntriesManager _turnoverEntriesManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IUserInfoManager _userInfoManager;
        private readonly ILocalNotificationService _localNotificationService;
        private readonly IMessagingHub _messagingHub;
        private readonly IUserLoginService _userLoginService;

        /// <summary>
        /// A plain field, not a notifying property, so IsEnterSalesButtonEnabled only reflects a
        /// new value once LoadProperties raises that property's name.
        /// </summary>
        private bool _isLastMonthDataCompleted;
        /// <summary>
        /// Holds the most recently fetched entry. Both LoadProperties and NavigateToEntryPage
        /// overwrite it, and it becomes null whenever a fetch fails.
        /// </summary>
        private TurnoverMonthEntryEntity _lastMonthEntry;
        private bool _isRefreshing;
        private bool _isCurrentlyParticipating;
        private bool _showPoweredBySpringboardText;
        private bool _showOutstandingCountsHistoricalData;
        private int _historyDataOutstandingItemCount;

        public TurnoverMenuPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            ILocalNotificationService localNotificationService,
            IMessagingHub messagingHub,
            IUserLoginService userLoginService,
            IUserDialogs userDialogs,
            ITurnoverEntriesManager turnoverEntriesManager,
            INavigationService navigationService) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _localNotificationService = localNotificationService;
            _messagingHub = messagingHub;
            _userLoginService = userLoginService;
            _navigationService = navigationService;
            _turnoverEntriesManager = turnoverEntriesManager;
            _userDialogs = userDialogs;

            // Registers this instance in the constructor, so each later "ReloadMenuPage" broadcast
            // reaches OnMessageReceived and reloads the menu.
            messagingHub.Subscribe(this, "ReloadMenuPage");

            RotatePortait();

            // Taps are queued onto the main thread, and the IsBusy check then drops any tap that
            // arrives while a fetch is running, such as a second tap during GetLastMonthEntry.
            GoToEntryPageCommand = new Command(() => Device.BeginInvokeOnMainThread(async () =>
            {
                if (IsBusy)
                    return;

                await NavigateToEntryPage();
            }));

            GoToHistoricalSalesPageCommand = new Command(() => Device.BeginInvokeOnMainThread(async () =>
            {
                if (IsBusy)
                    return;

                await NavigateToHistoricalSalesPage();
            }));

            // LoadProperties does its own main-thread dispatch, so this command calls it directly.
            RefreshPageCommand = new Command(() => LoadProperties());
        }

        public ICommand GoToEntryPageCommand { get; set; }
        public ICommand GoToHistoricalSalesPageCommand { get; set; }
        public ICommand RefreshPageCommand { get; set; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => base.SetProperty(ref _isRefreshing, value);
        }

        public string CentreName => App.RetailerInfo?.CentreName;

        public string RetailerName => App.RetailerInfo?.RetailerName;

        public string SubscriberId => nameof(TurnoverMenuPageViewModel);

        /// <summary>
        /// True only when DialogParam holds at least one message; a null DialogParam, null Messages
        /// or an empty list all count as no error.
        /// </summary>
        public bool HasError => DialogParam?.Messages != null && DialogParam.Messages.Any();

        /// <summary>
        /// All four conditions must hold. For example, with no errors, participating and online but
        /// last month already complete, this is false while IsHistoricalSalesButtonEnabled stays
        /// true.
        /// </summary>
        public bool IsEnterSalesButtonEnabled => !HasError && IsCurrentlyParticipating && !IsNetworkOffline && !_isLastMonthDataCompleted;

        public bool IsHistoricalSalesButtonEnabled => !HasError && IsCurrentlyParticipating && !IsNetworkOffline;

        /// <summary>
        /// Disables pull-to-refresh during any fetch, since each fetch holds IsBusy until it
        /// finishes.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;

        public bool IsCurrentlyParticipating
        {
            get => _isCurrentlyParticipating;
            set => base.SetProperty(ref _isCurrentlyParticipating, value);
        }

        public bool ShowPoweredBySpringboardText
        {
            get => _showPoweredBySpringboardText;
            set => base.SetProperty(ref _showPoweredBySpringboardText, value);
        }

        public bool ShowOutstandingCountsHistoricalData
        {
            get => _showOutstandingCountsHistoricalData;
            set => base.SetProperty(ref _showOutstandingCountsHistoricalData, value);
        }

        public int HistoryDataOutstandingItemCount
        {
            get => _historyDataOutstandingItemCount;
            set => base.SetProperty(ref _historyDataOutstandingItemCount, value);
        }

        /// <summary>
        /// LoadProperties only queues its fetch on the main thread and returns, so the
        /// notifications raised here reflect the state before the fetch. LoadProperties raises them
        /// again once its work completes.
        /// </summary>
        public override Task Initialize()
        {
            this.IsRefreshing = false;
            base.Initialize();
            this.LoadProperties();

            OnPropertyChanged("IsEnterSalesButtonEnabled");
            OnPropertyChanged("IsHistoricalSalesButtonEnabled");
            OnPropertyChanged("IsPullToRefreshEnabled");

            return Task.CompletedTask;
        }

        /// <summary>
        /// All three computed flags read IsNetworkOffline, so they are re-raised whenever
        /// connectivity changes.
        /// </summary>
        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            OnPropertyChanged("IsEnterSalesButtonEnabled");
            OnPropertyChanged("IsHistoricalSalesButtonEnabled");
            OnPropertyChanged("IsPullToRefreshEnabled");
        }

        /// <summary>
        /// Finds the first entry data item whose Type is one of the sale-amount ids and returns
        /// true only if its Value parses, in the current culture, as a decimal above zero. For
        /// example, "1250.50" gives true, while "0", "-5", unparseable text or no matching item
        /// give false. Needs a non-null _lastMonthEntry, which LoadProperties checks before
        /// calling.
        /// </summary>
        private bool HasLastMonthEntry()
        {
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();
            var saleAmountEntry = _lastMonthEntry.EntryData.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Type));

            if (saleAmountEntry == null)
            {
                return false;
            }

            if (decimal.TryParse(saleAmountEntry.Value, out var salesAmount))
            {
                return salesAmount > 0;
            }

            return false;
        }

        /// <summary>
        /// Returns the fetched entry, or null after either handled failure. Callers treat null as
        /// no entry, so failures show through the error list rather than as exceptions.
        /// </summary>
        private async Task<TurnoverMonthEntryEntity> GetLastMonthEntry()
        {
            try
            {
                IsBusy = true;
                ClearErrors();
                var lastMonthEntry = await _turnoverEntriesManager.FetchLastMonthTurnoverEntry();

                return lastMonthEntry;
            }
            catch (UnAuthorizedException)
            {
                // Awaits dismissal of the alert before starting logout, so the message is seen
                // before the session ends.
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (System.Exception ex)
            {
                // Builds the context shown with the error, using "N/A" for any missing email,
                // centre or retailer name.
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                this.LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally { IsBusy = false; }

            return null;
        }

        /// <summary>
        /// Stops the refresh indicator in every case, including offline, where it returns without
        /// touching the existing state. When online it queues the loading on the main thread and
        /// returns before that work finishes.
        /// </summary>
        private void LoadProperties()
        {
            // Reset the Pull to Refresh state to false
            IsRefreshing = false;

            // Check if the network is available
            if (IsNetworkOffline)
                return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Read from App.RetailerInfo on every load; missing retailer info gives false for
                // both, and a false participation flag disables both sales buttons.
                ShowPoweredBySpringboardText = App.RetailerInfo?.IsCentreCMK ?? false;
                IsCurrentlyParticipating = App.RetailerInfo?.IsCurrentlyParticipating ?? false;

                _lastMonthEntry = await GetLastMonthEntry();
                // Computed from whatever the fetch returned, including null after a failure.
                _isLastMonthDataCompleted = _turnoverEntriesManager.IsMonthSalesDataEntered(_lastMonthEntry);

                // The sale-amount check and the outstanding-count fetch only run when an entry was
                // fetched; after a failed fetch, the count and badge keep their previous values.
                if (_lastMonthEntry != null)
                {
                    var hasLastMonthEntry = HasLastMonthEntry();
                    var prefix = hasLastMonthEntry ? "Amend" : "Enter";

                    await DisplayOutstandingHistoryDataCount();
                }

                // Raised last so the bound states reflect the fetched entry, the completion flag
                // and any error added during the fetches.
                OnPropertyChanged("HasError");
                OnPropertyChanged("IsEnterSalesButtonEnabled");
                OnPropertyChanged("IsHistoricalSalesButtonEnabled");
                OnPropertyChanged("IsPullToRefreshEnabled");
            });
        }

        /// <summary>
        /// The badge shows only for a positive count. A failed count fetch returns 0, which hides
        /// it.
        /// </summary>
        private async Task DisplayOutstandingHistoryDataCount()
        {
            HistoryDataOutstandingItemCount = await GetOutstandingHistoryDataCount();
            ShowOutstandingCountsHistoricalData = HistoryDataOutstandingItemCount > 0;
        }

        /// <summary>
        /// Mirrors GetLastMonthEntry's busy, error and logout handling, but returns 0 instead of
        /// null when a handled failure occurs.
        /// </summary>
        private async Task<int> GetOutstandingHistoryDataCount()
        {
            try
            {
                IsBusy = true;
                ClearErrors();
                var outstandingCount = await _turnoverEntriesManager.FetchOutstandingHistoryDataCount();

                return outstandingCount;
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (System.Exception ex)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                this.LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally { IsBusy = false; }

            return 0;
        }

        private Task NavigateToHistoricalSalesPage()
        {
            return _navigationService.PushToTurnoverHistoricalSalesPage();
        }

        /// <summary>
        /// Fetches last month's entry again at tap time rather than reusing the cached one. If the
        /// fetch fails, it raises HasError so the recorded error shows and stays on the menu.
        /// Otherwise it pushes the entry page and asks it to refresh this menu after submission.
        /// </summary>
        private async Task NavigateToEntryPage()
        {
            _lastMonthEntry = await GetLastMonthEntry();

            if (_lastMonthEntry == null)
            {
                OnPropertyChanged("HasError");
                return;
            }

            var param = new TurnoverEntryPageParam
            {
                MonthEntryEntity = _lastMonthEntry,
                RefreshMenuOnPostSubmission = true,
                ShowQuestions = true,
            };

            await _navigationService.PushToEntryPage(param);
        }

        /// <summary>
        /// Only "ReloadMenuPage" triggers a reload; any other key is ignored.
        /// </summary>
        public Task OnMessageReceived(string messageKey, object parameter = null)
        {
            if (messageKey == "ReloadMenuPage")
            {
                this.LoadProperties();
            }

            return Task.CompletedTask;
        }
    }
}

/*
 * Drives the weekly sales menu. On initialisation, on pull-to-refresh and on each "ReloadMenuPage"
 * message, it fetches the last sale period's week entry and then the outstanding historical item
 * count through the weekly entries manager. It then raises notifications so the computed button
 * and refresh states are re-read. Each fetch sets IsBusy and clears errors. An
 * UnAuthorizedException becomes an alert followed by logout; any other exception is logged into
 * the error list behind HasError. Unlike the monthly menu, the navigation commands do not check
 * IsBusy, and the entry page is reached through a fresh fetch that is wrapped with the push in one
 * try block.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Managers;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class WeeklyMenuPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        private readonly IUserInfoManager _userInfoManager;
        private readonly IWeeklyEntriesManager _entriesManager;
        private readonly IMessagingHub _messagingHub;
        private readonly ILocalNotificationService _localNotificationService;
        private readonly IUserLoginService _userLoginService;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// A plain field read by IsEnterSalesButtonEnabled, so a change is only seen once
        /// LoadProperties raises that property's name.
        /// </summary>
        private bool _isLastWeekDataCompleted;
        /// <summary>
        /// Holds the latest week entry fetched by LoadProperties; it is null after a failed fetch.
        /// </summary>
        private WeekEntryEntity _lastPeriodWeekEntry;
        private bool _isRefreshing;
        private bool _isCurrentlyParticipating;
        private bool _showPoweredBySpringboardText;
        private int _historyDataOutstandingItemCount;
        private bool _showOutstandingCountsHistoricalData;

        public WeeklyMenuPageViewModel(
            IOrientationHandler orientationHandler,
            IMessagingHub messagingHub,
            ILocalNotificationService localNotificationService,
            IUserInfoManager userInfoManager,
            IUserLoginService userLoginService,
            INavigationService navigationService,
            IUserDialogs userDialogs,
            IWeeklyEntriesManager entriesManager) : base(navigationService, orientationHandler)
        {
            _entriesManager = entriesManager;
            _messagingHub = messagingHub;
            _localNotificationService = localNotificationService;
            _userInfoManager = userInfoManager;
            _userLoginService = userLoginService;
            _navigationService = navigationService;
            _userDialogs = userDialogs;

            // Registers for "ReloadMenuPage" so broadcasts from other pages trigger LoadProperties
            // through OnMessageReceived.
            messagingHub.Subscribe(this, "ReloadMenuPage");

            RotatePortait();
            // LoadProperties does its own main-thread dispatch, so the refresh command calls it
            // directly.
            RefreshPageCommand = new Command(() => LoadProperties());

            // These commands queue navigation on the main thread without an IsBusy check, so each
            // tap starts its own fetch or push.
            GoToEntryPageCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await NavigateToEntryPage()));
            GoToMissingSalesPageCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await NavigateToHistoricalSalesPage()));
        }

        public ICommand RefreshPageCommand { get; set; }
        public ICommand GoToEntryPageCommand { get; set; }
        public ICommand GoToMissingSalesPageCommand { get; set; }
        public ICommand GoToReportsPageCommand { get; set; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => base.SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// True only when DialogParam holds at least one message; a null DialogParam, null Messages
        /// or an empty list count as no error.
        /// </summary>
        public bool HasError => DialogParam?.Messages != null && DialogParam.Messages.Any();

        /// <summary>
        /// All four conditions must hold. For example, with no errors, participating and online but
        /// last week's entry already entered, this is false while the historical button stays
        /// enabled.
        /// </summary>
        public bool IsEnterSalesButtonEnabled => !HasError && IsCurrentlyParticipating && !IsNetworkOffline && !_isLastWeekDataCompleted;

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

        public string CentreName => App.RetailerInfo?.CentreName;

        public string RetailerName => App.RetailerInfo?.RetailerName;

        public string SubscriberId => nameof(WeeklyMenuPageViewModel);

        public int HistoryDataOutstandingItemCount
        {
            get => _historyDataOutstandingItemCount;
            set => base.SetProperty(ref _historyDataOutstandingItemCount, value);
        }

        public bool ShowOutstandingCountsHistoricalData
        {
            get => _showOutstandingCountsHistoricalData;
            set => base.SetProperty(ref _showOutstandingCountsHistoricalData, value);
        }

        /// <summary>
        /// LoadProperties only queues its fetch and returns, so these notifications reflect the
        /// pre-fetch state; LoadProperties raises them again once its work completes.
        /// </summary>
        public override Task Initialize()
        {
            base.Initialize();
            this.LoadProperties();

            OnPropertyChanged("IsEnterSalesButtonEnabled");
            OnPropertyChanged("IsHistoricalSalesButtonEnabled");
            OnPropertyChanged("IsPullToRefreshEnabled");

            return Task.CompletedTask;
        }

        /// <summary>
        /// All three computed flags read IsNetworkOffline, so they are re-raised when connectivity
        /// changes.
        /// </summary>
        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            OnPropertyChanged("IsEnterSalesButtonEnabled");
            OnPropertyChanged("IsHistoricalSalesButtonEnabled");
            OnPropertyChanged("IsPullToRefreshEnabled");
        }

        /// <summary>
        /// Returns the fetched week entry, or null after either handled failure. An unauthorised
        /// response shows an alert and then logs the user out; any other exception is logged and
        /// added to the error list.
        /// </summary>
        private async Task<WeekEntryEntity> GetLastSalePeriodWeekEntry()
        {
            try
            {
                IsBusy = true;
                ClearErrors();

                var lastWeekEntry = await _entriesManager.FetchLastSalePeriodWeekEntry();
                return lastWeekEntry;
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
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
        /// Offline, it returns after stopping the refresh indicator and leaves the existing state
        /// as it was. Online, it queues the loading on the main thread and returns before that work
        /// finishes.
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
                // Reset again when the queued work starts, so a refresh flag set between queueing
                // and running is also cleared.
                IsRefreshing = false;
                // Missing retailer info gives false for both flags, which disables both sales
                // buttons.
                ShowPoweredBySpringboardText = App.RetailerInfo?.IsCentreCMK ?? false;
                IsCurrentlyParticipating = App.RetailerInfo?.IsCurrentlyParticipating ?? false;

                _lastPeriodWeekEntry = await GetLastSalePeriodWeekEntry();
                // A null entry counts as not completed. For example, a failed fetch gives false
                // here, leaving the Enter button to the other conditions.
                _isLastWeekDataCompleted = _lastPeriodWeekEntry != null && _lastPeriodWeekEntry.HasEntryEntered();
                // The outstanding count is fetched whether or not a week entry was found.
                await DisplayOutstandingHistoryDataCount();

                // Raised last so bindings see the fetched entry's completion and any errors added
                // by either fetch.
                OnPropertyChanged("HasError");
                OnPropertyChanged("IsEnterSalesButtonEnabled");
                OnPropertyChanged("IsHistoricalSalesButtonEnabled");
                OnPropertyChanged("IsPullToRefreshEnabled");
            });
        }

        /// <summary>
        /// Pushes the entry page with the given week entry, asking it to refresh this menu and show
        /// its questions after submission.
        /// </summary>
        private async Task ProcessNavigation(WeekEntryEntity weekEntry)
        {
            var param = new WeekEntryPageParam
            {
                WeekEntry = weekEntry,
                RefreshMenuOnPostSubmission = true,
                ShowQuestionOnPostSubmission = true,
            };

            await _navigationService.PushToEntryPage(param);
        }

        private Task NavigateToHistoricalSalesPage()
        {
            return _navigationService.PushToWeeklyEntryHistoricalSalesPage();
        }

        /// <summary>
        /// The fetch and the push share one try block, so an exception from the navigation push is
        /// handled like a fetch failure. IsBusy stays true until the push completes, and the
        /// fetched entry is passed on as returned.
        /// </summary>
        private async Task NavigateToEntryPage()
        {
            try
            {
                IsBusy = true;
                ClearErrors();

                var weekEntryLastPeriod = await _entriesManager.FetchLastSalePeriodWeekEntry();
                await ProcessNavigation(weekEntryLastPeriod);
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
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
        }

        /// <summary>
        /// Returns false when no week entry is loaded; otherwise it defers to the entry's own
        /// HasEntryEntered check.
        /// </summary>
        private bool HasAnyEntryLastSalesCollectionPeriod()
        {
            if (_lastPeriodWeekEntry == null)
            {
                return false;
            }

            return _lastPeriodWeekEntry.HasEntryEntered();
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
        /// Follows the same busy, error and logout handling as the week-entry fetch, but returns 0
        /// instead of null after a handled failure.
        /// </summary>
        private async Task<int> GetOutstandingHistoryDataCount()
        {
            try
            {
                IsBusy = true;
                ClearErrors();
                var outstandingCount = await _entriesManager.FetchOutstandingHistoryDataCount();

                return outstandingCount;
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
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

        /// <summary>
        /// Only "ReloadMenuPage" triggers a reload; any other key is ignored and a completed task
        /// is returned.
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

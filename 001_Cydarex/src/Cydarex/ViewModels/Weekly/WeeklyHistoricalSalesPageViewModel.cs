/*
 * Shows the list of past week entries and opens one in the entry page when tapped. The list loads
 * on Initialize, on the refresh command and whenever the "ReloadHistoricalSalesPage" message
 * arrives, which the entry page broadcasts after a submit when its refresh flag is set. Each load
 * and tap sets IsBusy while it runs. An unauthorized error becomes an alert followed by logout,
 * and any other error becomes an entry in the error list.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Managers;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Cydarex.ViewModels.Weekly
{
    public class WeeklyHistoricalSalesPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        private readonly IUserInfoManager _userInfoManager;
        private readonly IMessagingHub _messagingHub;
        private readonly IWeeklyEntriesManager _entriesManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IUserDialogs _userDialogs;
        private readonly INavigationService _navigationService;
        private bool _isRefreshing;
        private IEnumerable<WeekEntryHistoryItem> _weekEntryHistoryItemList;

        public ICommand ItemTappedCommand { get; set; }
        public ICommand RefreshPageCommand { get; set; }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public IEnumerable<WeekEntryHistoryItem> WeekEntryHistoryItemList
        {
            get { return _weekEntryHistoryItemList; }
            set
            {
                SetProperty(ref _weekEntryHistoryItemList, value);
            }
        }

        public string SubscriberId => nameof(WeeklyHistoricalSalesPageViewModel);

        public string CentreName => App.RetailerInfo?.CentreName;
        public string RetailerName => App.RetailerInfo?.RetailerName;

        /// <summary>
        /// Computed, so it is raised explicitly after each load and on every connectivity change.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;
        
        public WeeklyHistoricalSalesPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            IMessagingHub messagingHub,
            IWeeklyEntriesManager entriesManager,
            IUserLoginService userLoginService,
            IUserDialogs userDialogs,
            INavigationService navigationService
            ) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _messagingHub = messagingHub;
            _entriesManager = entriesManager;
            _userLoginService = userLoginService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;

            RotatePortait();

            // The tapped item arrives as the command parameter.
            ItemTappedCommand = new Command<WeekEntryHistoryItem>(async (WeekEntryHistoryItem entity) => await OnItemTapped(entity));

            RefreshPageCommand = new Command(async () => { await LoadProperties(); });

            // Registers for the reload message; OnMessageReceived handles it.
            messagingHub.Subscribe(this, "ReloadHistoricalSalesPage");
        }

        public override Task Initialize()
        {
            // The work is queued on the main thread and not awaited, so Initialize returns before
            // base initialization and the fetch have run; load errors are handled inside
            // LoadProperties.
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

        async Task OnItemTapped(WeekEntryHistoryItem historyItem)
        {
            try
            {
                // Taps while offline are ignored; the finally block still runs and clears IsBusy.
                if (IsNetworkOffline) return;

                IsBusy = true;

                // The full entry for the tapped week is fetched by its start date before
                // navigating.
                var paramEntry = await _entriesManager.FetchWeekEntry(historyItem.StartDate);

                // Weeks already entered open read-only and missing weeks open editable. Both
                // refresh flags make a submit from the entry page broadcast reloads for the menu
                // page and this list, and no question page follows.
                var param = new WeekEntryPageParam()
                {
                    IsReadOnlyMode = !historyItem.IsMissing,
                    WeekEntry = paramEntry,
                    RefreshMenuOnPostSubmission = true,
                    RefreshMissingSalesOnPostSubmission = true,
                    ShowQuestionOnPostSubmission = false
                };

                await _navigationService.PushToEntryPage(param);

            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(
                    ErrorMessageConstants.MessageUnauthenticated,
                    ErrorMessageConstants.TitleUnauthenticated);

                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                // Built only on failure, to report user, centre and retailer, with "N/A" for any
                // missing value.
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadProperties()
        {
            try
            {
                // IsRefreshing is cleared before the fetch, and the load is shown through IsBusy
                // instead.
                IsRefreshing = false;
                IsBusy = true;
                
                WeekEntryHistoryItemList = await _entriesManager.FetchHistoryItemList();
                // Errors are cleared only after a successful fetch; on failure the previous list
                // stays assigned.
                ClearErrors();
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(
                   ErrorMessageConstants.MessageUnauthenticated,
                   ErrorMessageConstants.TitleUnauthenticated);

                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
                // IsBusy has just changed, so the computed IsPullToRefreshEnabled is re-raised.
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            }
        }

        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            // Any other message key is ignored.
            if (messageKey == "ReloadHistoricalSalesPage")
            {
                await LoadProperties();
            }
        }
    }
}

/*
 * Loads the signed-in retailer's report list through the GraphQL manager and opens a chosen report
 * as a web page. LoadProperties is the single loading path. It is reached from Initialize on the
 * main thread, from the refresh command, from a switch back to online, and from the
 * "SetOrientationReportsPage" hub message, and it does nothing while offline. Opening a report
 * first asks for a presigned URL using the report's key, then pushes a web page whose URL depends
 * on the runtime platform. Both queries raise IsBusy around the call. An unauthorized failure
 * leads to an alert and then logout; any other failure becomes a logged error entry tagged with
 * the user's email, centre and retailer names.
 */
using GraphQL.Client.Http;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Managers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Web;

namespace Cydarex.ViewModels
{
    public class ReportsPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        private readonly IMessagingHub _messagingHub;
        private readonly IOrientationHandler _orientationHandler;
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly Acr.UserDialogs.IUserDialogs _userDialogs;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IUserLoginService _userLoginService;

        private bool _isRefreshing;
        private FootfallSummaryData _footfallSummaryData;
        private ObservableCollection<RetailerReportsData> _reportDataList;
        private ObservableCollection<NewStoriesListData> _newStoriesListData;
        private string _navigationBarTitle;

        public ReportsPageViewModel(
            IOrientationHandler orientationHandler,
            IMessagingHub messagingHub,
            IUserInfoManager userInfoManager,
            INavigationService navigationService,
            Acr.UserDialogs.IUserDialogs userDialogs,
            IGraphQLManager graphQLManager,
            IUserLoginService userLoginService) : base(navigationService, orientationHandler)
        {
            _orientationHandler = orientationHandler;
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _graphQLManager = graphQLManager;
            _userLoginService = userLoginService;
            _messagingHub = messagingHub;
            ShowNavigationBar = true;

            // Subscribes during construction, so the page reloads whenever this key is published
            // on the hub. OnMessageReceived compares against the same literal, so changing one
            // string without the other stops the reload without any error.
            messagingHub.Subscribe(this, "SetOrientationReportsPage");

            RefreshPageCommand = new Command(async () =>
            {
                await LoadProperties();
            });

            // Bound per list item; the item's Key is the only value passed on to the presigned-URL
            // query.
            OpenReportCommand = new Command<RetailerReportsData>(async (reportListData) =>
            {
                await OpenReport(reportListData);
            });
        }

        public ICommand RefreshPageCommand { get; set; }
        public ICommand OpenReportCommand { get; set; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public FootfallSummaryData FootfallSummaryData
        {
            get => _footfallSummaryData;
            set => SetProperty(ref _footfallSummaryData, value);
        }

        public ObservableCollection<RetailerReportsData> ReportDataList
        {
            get => _reportDataList;
            set => SetProperty(ref _reportDataList, value);
        }

        public ObservableCollection<NewStoriesListData> NewStoriesListData
        {
            get => _newStoriesListData;
            set => SetProperty(ref _newStoriesListData, value);
        }

        /// <summary>
        /// These three read the app-wide App.RetailerInfo on every access and return null while it
        /// is unset; both error paths then fall back to "N/A".
        /// </summary>
        public string CentreName => App.RetailerInfo?.CentreName;

        public string RetailerGuid => App.RetailerInfo?.RetailerGuid.ToString();

        public string RetailerName => App.RetailerInfo?.RetailerName;

        /// <summary>
        /// Computed from IsBusy and connectivity rather than stored, so LoadProperties and
        /// OnConnectivityStateChanged raise its change notification by hand after either of those
        /// changes.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;

        public string SubscriberId => nameof(ReportsPageViewModel);

        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }

        /// <summary>
        /// Schedules the work on the main thread and returns a completed task at once, so a caller
        /// awaiting Initialize does not wait for base initialization or the reports query to
        /// finish.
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

        /// <summary>
        /// Reloads only when the new state is online; the refresh-enabled notification is raised in
        /// both cases so the pull gesture follows connectivity.
        /// </summary>
        public override async void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            if (isOnline) await LoadProperties();
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        private async Task LoadProperties()
        {
            // Clears the refresh spinner before the offline check, so a pull-to-refresh made while
            // offline still ends its spinner even though nothing is loaded.
            IsRefreshing = false;
            if (IsNetworkOffline) return;
            RotatePortait();
            NavigationBarTitle = "Retailer Reports";
            await QueryRetailerReportsData();
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        private async Task OpenReport(RetailerReportsData reportListData)
        {
            if (IsNetworkOffline) return;
            // An empty result means the query failed, returned nothing or triggered logout; an
            // error has already been recorded or the alert shown, so no navigation follows.
            var presignedUrl = await QueryPresignedUrlData(reportListData.Key);
            if (string.IsNullOrEmpty(presignedUrl))
                return;

            // On Android the presigned link is percent-encoded and passed as the url parameter of
            // an embedded web viewer; UrlEncode turns "?" into "%3f" and "&" into "%26", so the
            // link's own query stays inside that parameter. Other platforms open the presigned URL
            // directly.
            var encodedUrl = HttpUtility.UrlEncode(presignedUrl);
            var pdfUrl = "https://docs.google.com/viewer?url=" + encodedUrl + "&embedded=true";
            string pdfLink = Device.RuntimePlatform == "Android" ? pdfUrl : presignedUrl;

            WebPageParam param = new WebPageParam
            {
                Url = pdfLink,
                IsReport = true
            };

            await _navigationService.PushToWebPage(param);
        }

        private async Task QueryRetailerReportsData()
        {
            if (IsNetworkOffline) return;
            try
            {
                try
                {
                    // Busy is raised and earlier errors are cleared before the request; the outer
                    // finally resets IsBusy whichever catch runs, including after the logout flow.
                    IsBusy = true;
                    ClearErrors();
                    var retailerReportsData = await _graphQLManager.QueryRetailerReportsData();
                    // The list is replaced only when the result has items, so an empty response
                    // leaves the reports already on screen unchanged and adds no error.
                    if (retailerReportsData.Any() && retailerReportsData.Count > 0)
                    {
                        ReportDataList = retailerReportsData;
                    }
                }
                catch (UnAuthorizedException)
                {
                    await ShowAuthenticationPage();
                }
                catch (Exception ex)
                {
                    // The error context is built only on failure; the null-conditional chain
                    // yields "N/A" when either the manager or its UserInfo is null.
                    InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                    {
                        UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                        CentreName = CentreName ?? "N/A",
                        RetailerName = RetailerName ?? "N/A"
                    };
                    LogError(ex);
                    AddToErrorMessageList(infoParam, new[] { ex.Message });
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the presigned URL, or string.Empty when the reply is empty, the call throws or
        /// the user is unauthorized. Unlike the list query, an empty reply here also adds a generic
        /// error message, built with the same user, centre and retailer context as an exception.
        /// </summary>
        private async Task<string> QueryPresignedUrlData(string key)
        {
            InfoPopupDialogParam infoParam = new InfoPopupDialogParam
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = CentreName ?? "N/A",
                RetailerName = RetailerName ?? "N/A"
            };

            string presignedUrl = string.Empty;

            try
            {
                try
                {
                    IsBusy = true;
                    ClearErrors();
                    var presignedUrlData = await _graphQLManager.QueryPresignedUrlData(key);
                    if (!string.IsNullOrEmpty(presignedUrlData))
                    {
                        presignedUrl = presignedUrlData;
                    }
                    else
                    {
                      var  errorMessage = "Something went wrong while fetching the reports. Please try again";
                        AddToErrorMessageList(infoParam, new[] { errorMessage });
                    }
                }
                catch (UnAuthorizedException)
                {
                    await ShowAuthenticationPage();
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    AddToErrorMessageList(infoParam, new[] { ex.Message });
                }
            }
            finally
            {
                IsBusy = false;
            }
            return presignedUrl;
        }

        /// <summary>
        /// Waits for the user to dismiss the alert before running the base logout with the login
        /// service.
        /// </summary>
        private async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
            await ProcessUserLogout(_userLoginService);
        }

        /// <summary>
        /// Rotates before reloading because LoadProperties returns before its own rotation when
        /// offline; this way the message still forces portrait without a network.
        /// </summary>
        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            if (messageKey == "SetOrientationReportsPage")
            {
                RotatePortait();
                await LoadProperties();
            }
        }
    }
}

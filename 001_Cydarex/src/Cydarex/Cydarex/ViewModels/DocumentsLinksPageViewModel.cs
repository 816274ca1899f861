/*
 * Backs the documents-and-links page for the current centre. Each load stops the refresh spinner,
 * skips everything while offline, locks the page to portrait and asks the GraphQL manager for the
 * centre's title and nodes. A load is started by page initialization, the refresh command,
 * regaining connectivity, or the "SetOrientationDocumentsLinksPage" message this view model
 * subscribes to in its constructor. Tapping a child item either opens a link in the system browser
 * or fetches a presigned URL for a document and pushes it to the in-app web page. Any unauthorized
 * error leads to an alert and a logout, and other errors are logged and added to the page's error
 * list.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Managers;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels.DocumentsLinksModel;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using System;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Class for DocumentsLinksPageViewModel
    /// </summary>
    public class DocumentsLinksPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        #region Private Properties
        private readonly IMessagingHub _messagingHub;
        private readonly IOrientationHandler _orientationHandler;
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IErrorLogger _errorLogger;
        private bool _isRefreshing;
        private bool _hasDocsAndLinks;
        private System.Collections.ObjectModel.ObservableCollection<NodesData> _nodes;
        private string _documentTitle;
        private string _navigationBarTitle;
        #endregion

        #region Commands
        public System.Windows.Input.ICommand RefreshPageCommand { get; set; }
        public System.Windows.Input.ICommand OpenChildDataCommand { get; set; }

        #endregion

        #region Constructor
        public DocumentsLinksPageViewModel(IMessagingHub messagingHub,
                                           IOrientationHandler orientationHandler,
                                           IUserInfoManager userInfoManager,
                                           INavigationService navigationService,
                                           IUserDialogs userDialogs,
                                           IGraphQLManager graphQLManager,
                                           IUserLoginService userLoginService,
                                           IErrorLogger errorLogger)
                                           : base (navigationService, orientationHandler)
        {
            _orientationHandler = orientationHandler;
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _graphQLManager = graphQLManager;
            _userLoginService = userLoginService;
            _errorLogger = errorLogger;
            _messagingHub = messagingHub;
            ShowNavigationBar = true;
            // The subscription is what routes this message key to OnMessageReceived, which reloads
            // the page.
            messagingHub.Subscribe(this, "SetOrientationDocumentsLinksPage");


            #region refresh command
            RefreshPageCommand = new Command(async () =>
            {
                await LoadProperties();
                // IsPullToRefreshEnabled is computed from IsBusy and IsNetworkOffline and raises
                // no change notice of its own, so it is refreshed by hand after each load.
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            });
            #endregion

            #region open child data command
            // The command parameter is the tapped ChildData, which OpenChildData routes by its
            // ClassName.
            OpenChildDataCommand = new Command<ChildData>(async (ChildData childData) =>
            {
                await OpenChildData(childData);
            });
            #endregion
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// True, when the pull to refresh is in progress
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public bool HasDocsAndLinks
        {
            get { return _hasDocsAndLinks; }
            set { SetProperty(ref _hasDocsAndLinks, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<NodesData> Nodes
        {
            get { return _nodes; }
            set { SetProperty(ref _nodes, value); }
        }

        public string DocumentTitle
        {
            get { return _documentTitle; }
            set { SetProperty(ref _documentTitle, value); }
        }

        /// <summary>
        /// These four values are null when App.RetailerInfo is null; error reports replace a null
        /// with "N/A".
        /// </summary>
        public string CentreName => App.RetailerInfo?.CentreName.ToString();

        public string CentreGuid => App.RetailerInfo?.CentreGuid.ToString();

        public string RetailerName => App.RetailerInfo?.RetailerName.ToString();

        public string RetailerGuid => App.RetailerInfo?.RetailerGuid.ToString();

        public string SubscriberId => "DocumentsLinksPageViewModel";

        /// <summary>
        /// Pull-to-refresh is allowed only when no request is running and the device is online.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;

        public string NavigationBarTitle
        {
            get { return _navigationBarTitle; }
            set { SetProperty(ref _navigationBarTitle, value); }
        }
        #endregion

        #region PageViewModelBase Override Methods
        /// <summary>
        /// Method for Initialize or Set initial properties value
        /// </summary>
        /// <returns>Task</returns>
        public override Task Initialize()
        {
            // The work is queued on the main thread and the method returns a completed task at
            // once, so a caller awaiting Initialize does not wait for the base initialization or
            // the data load.
            IsRefreshing = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();
                await LoadProperties();

                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Method on connectivity state h check event fires
        /// </summary>
        public override async void OnConnectivityStateChanged(bool isOnline)
        {
            // The base call runs first so IsNetworkOffline reflects the new state before the
            // reload and the refresh-enabled check use it.
            base.OnConnectivityStateChanged(isOnline);
            if (isOnline)
                await LoadProperties();

            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Method for load all properties
        /// </summary>
        private async Task LoadProperties()
        {
            // Resetting IsRefreshing ends the pull-to-refresh spinner even when the method returns
            // early because the device is offline.
            IsRefreshing = false;
            if (IsNetworkOffline)
                return;

            // A default title is shown until the query returns; QueryCenterDocumentsData replaces
            // it with the response title when one is present.
            NavigationBarTitle = "Documents & Links";

            // Locked docs and Links in Portrait mode
            RotatePortait();

            await QueryCenterDocumentsData();
        }

        private async Task QueryCenterDocumentsData()
        {
            // IsBusy is set for the duration of the query and cleared in the finally block, so
            // IsPullToRefreshEnabled is false while the request runs.
            IsRefreshing = false;
            try
            {
                IsBusy = true;
                ClearErrors();

                CentreDocumentsLinksData response = await _graphQLManager.QueryCenterDocumentsData(CentreGuid);
                // A null response leaves the title, nodes and flag from the previous load
                // unchanged.
                if (response != null)
                {
                    DocumentTitle = response.Title;
                    // A response without a title falls back to the same default title used before
                    // the query.
                    NavigationBarTitle = DocumentTitle ?? "Documents & Links";
                    var nodesData = response.Nodes;
                    if (nodesData != null && nodesData.Count > 0)
                    {
                        HasDocsAndLinks = true;
                        Nodes = nodesData;
                    }
                    else
                    {
                        // Nodes is not cleared here, so the collection from an earlier load stays
                        // bound; HasDocsAndLinks is the flag that says whether there is anything
                        // to show.
                        HasDocsAndLinks = false;
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                // The report context falls back to "N/A" for each field the user or retailer info
                // cannot supply.
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OpenChildData(ChildData childData)
        {
            // The comparison is case-sensitive, so only the exact ClassName "link" opens a web
            // link; every other value, including "Link", is treated as a document.
            bool isLink = childData.ClassName.Equals("link");
            if (isLink)
            {
                await OpenLinksData(childData.Link);
            }
            else
            {
                await OpenDocumentsData(childData.Document);
            }
        }

        private async Task OpenDocumentsData(DocumentsData documentsData)
        {
            string presignedUrl = await QueryPresignedUrlData(documentsData.S3Key);
            // An empty URL means the lookup failed and QueryPresignedUrlData has already recorded
            // the error, so nothing is opened.
            if (string.IsNullOrEmpty(presignedUrl))
                return;
            // The presigned URL is encoded because it becomes a query parameter of the viewer URL,
            // and its own query string would otherwise be read as part of the outer one.
            var encodedUrl = HttpUtility.UrlEncode(presignedUrl);
            var pdfUrl = "https://docs.google.com/viewer?url=" + encodedUrl + "&embedded=true";
            // Android gets the document through the embedded web viewer URL, while other platforms
            // load the presigned URL directly.
            var pdfLink = Device.RuntimePlatform == "Android" ? pdfUrl : presignedUrl;

            var param = new WebPageParam
            {
                Url = pdfLink,
                IsReport = false
            };

            await _navigationService.PushToWebPage(param);
        }

        private async Task<string> QueryPresignedUrlData(string key)
        {
            // The context is built before the call because both the empty-response branch and the
            // exception branch report with it.
            InfoPopupDialogParam infoParam = new InfoPopupDialogParam
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = CentreName ?? "N/A",
                RetailerName = RetailerName ?? "N/A"
            };

            // The method returns an empty string whenever no URL was obtained, whether the
            // response was empty, the user was logged out or an exception occurred.
            string presignedUrl = string.Empty;
            try
            {
                IsBusy = true;
                ClearErrors();

                string response = await _graphQLManager.QueryPresignedUrlData(key);
                if (!string.IsNullOrEmpty(response))
                {
                    presignedUrl = response;
                }
                else
                {
                    string errorMessage = "Something went wrong while fetching the reports. Please try again";
                    AddToErrorMessageList(infoParam, new string[] { errorMessage });
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
            return presignedUrl;
        }

        private async Task OpenLinksData(LinksData linkListData)
        {
            // IsBusy covers the browser launch plus a one-second pause after it returns.
            IsBusy = true;
            try
            {
                await OpenWebLink(linkListData.Url);
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Task OpenWebLink(string webLink)
        {
            // The browser launch is marshalled onto the main thread and opens in the platform's
            // preferred browser mode.
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
               return Browser.OpenAsync(webLink, BrowserLaunchMode.SystemPreferred);
            });
        }

        /// <summary>
        /// Shows the Authentication page
        /// </summary>
        /// <returns></returns>
        private async Task ShowAuthenticationPage()
        {
            // The alert is awaited so the user dismisses it before the logout runs.
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);

            await ProcessUserLogout(_userLoginService);
        }
        #endregion

        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            // Any other message key is ignored.
            if (messageKey == "SetOrientationDocumentsLinksPage")
            {
                await LoadProperties();
            }           
        }
    }
}

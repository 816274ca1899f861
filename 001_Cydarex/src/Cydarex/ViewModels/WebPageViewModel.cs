/*
 * Backs a page that shows a URL passed in a WebPageParam. The user can switch it between portrait
 * and landscape and go back to the previous page. Before popping, it broadcasts one of two
 * orientation messages, chosen by IsReport. Rotation reads the device's current orientation
 * through DeviceDisplay and adjusts both the IsLandscape flag and the side margins. Opening a link
 * in the system browser runs on the main thread; failures are logged and added to the error list
 * instead of being thrown.
 */
using Cydarex.Infrastructure;
using Cydarex.Managers;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class WebPageViewModel : PageViewModelBase, IInitializable<WebPageParam>
    {
        private readonly IOrientationHandler _orientationHandler;
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly IMessagingHub _messagingHub;
        private readonly IErrorLogger _errorLogger;

        private string _url;
        private bool _isReport;
        private bool _isLandscape;
        private Thickness _margin;


        public WebPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            INavigationService navigationService,
            IMessagingHub messagingHub,
            IErrorLogger errorLogger) : base(navigationService, orientationHandler)
        {
            _orientationHandler = orientationHandler;
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _messagingHub = messagingHub;
            _errorLogger = errorLogger;
            RotateCommand = new Command(() =>
            {
                RotateScreen();
            });

            NavigateBackCommand = new Command(async () =>
            {
                await NavigateBack();
            });
        }

        public ICommand RotateCommand { get; set;  }
        public ICommand NavigateBackCommand { get; set; }
        public string CentreName => App.RetailerInfo?.CentreName;
        public string RetailerName => App.RetailerInfo?.RetailerName;

        public string Url { get => _url; set => base.SetProperty(ref _url, value); }
        public bool IsReport
        {
            get => _isReport;
            set => base.SetProperty(ref _isReport, value);
        }
        public bool IsLandscape
        {
            get => _isLandscape;
            set => base.SetProperty(ref _isLandscape, value);
        }
        public Thickness Margin
        {
            get => _margin;
            set => base.SetProperty(ref _margin, value);
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
        }

        /// <summary>
        /// A null param or empty Url leaves the page without a Url and its orientation untouched.
        /// </summary>
        public async Task InitializeWithParam(WebPageParam param = null)
        {
            if(param != null && !string.IsNullOrEmpty(param.Url))
            {
                Url = param.Url;
                IsReport = param.IsReport;
                await LoadProperties();
            }
            
        }

        /// <summary>
        /// Offline, it returns without changing orientation. On Android it only resets the
        /// IsLandscape flag; on other platforms it sets the orientation handler's IsPortrait to
        /// false.
        /// </summary>
        private async Task LoadProperties()
        {
            if (IsNetworkOffline)
                return;
            if (Device.RuntimePlatform == Device.Android)
            {
                IsLandscape = false;
            }
            else
            {
                _orientationHandler.IsPortrait = false;
            }

        }

        /// <summary>
        /// Toggles only when the device orientation matches the current flag. Landscape with the
        /// device in landscape switches to portrait with zero margins. Not landscape with the
        /// device in portrait switches to landscape with 150-unit left and right margins. Any other
        /// combination, including an unknown orientation, changes nothing.
        /// </summary>
        private void RotateScreen()
        {
            IsBusy = true;
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var deviceOrientation = displayInfo.Orientation;

            if (IsLandscape)
            {
                if (deviceOrientation == DisplayOrientation.Landscape)
                {
                    IsLandscape = false;
                    Margin = new Thickness(0, 0, 0, 0);
                    _orientationHandler.ForcePortrait();
                }
            }
            else
            {
                if (deviceOrientation == DisplayOrientation.Portrait)
                {
                    IsLandscape = true;
                    Margin = new Thickness(150, 0, 150, 0);
                    _orientationHandler.ForceLandscape();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Catches any failure from opening the browser, logs it, and adds its message to the error
        /// list along with the user, centre and retailer context, using "N/A" for missing values.
        /// </summary>
        private async Task OpenExternalBrowser()
        {
            try
            {
                await OpenPdfLink(Url);
            }
            catch (Exception ex)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"

                };

                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new []{ex.Message});
            }
           
        }
        /// <summary>
        /// The orientation message is broadcast before the pop is awaited. Report pages and
        /// document-link pages receive different message keys.
        /// </summary>
        private async Task NavigateBack()
        {
            if(IsReport)
            {
                _messagingHub.BroadcastMessage("SetOrientationReportsPage");
            }
            else
            {
                _messagingHub.BroadcastMessage("SetOrientationDocumentsLinksPage");
            }           
               
            await _navigationService.PopPage();
        }

        /// <summary>
        /// Opens the link in the system browser on the main thread with the form-sheet presentation
        /// flag. The returned task completes when the open call completes.
        /// </summary>
        public Task OpenPdfLink(string pdfLink)
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                var options = new BrowserLaunchOptions
                {
                    Flags = BrowserLaunchFlags.PresentAsFormSheet
                };
                return Browser.OpenAsync(pdfLink, options);
            });
        }
    
        
    }
}

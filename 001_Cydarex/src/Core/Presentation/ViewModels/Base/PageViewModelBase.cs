using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Cydarex.Constants;
using Cydarex.Infrastructure;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Base page view model.
    /// </summary>
    public abstract class PageViewModelBase : NotifiableObject
    {
        /// <summary>
        /// The base class keeps these two services private, so derived view models that need them
        /// hold their own copies.
        /// </summary>
        private readonly IOrientationHandler _orientationHandler;
        private readonly INavigationService _navigationService;
        private IEmailService _emailService;
        private IPhoneDialerService _phoneDialer;
        private INetworkService _networkService;
        private IErrorLogger _errorLogger;
        /// <summary>
        /// Default text for failed loads; derived pages may replace it in their constructors.
        /// </summary>
        private string _friendlyErrorMessage = ErrorMessageConstants.MessageGenericPullRetry;
        private bool _isBusy;
        private bool _showNavigationBar;
        /// <summary>
        /// The back button is on by default, while the bar itself and its logo start hidden.
        /// </summary>
        private bool _showNavigationBarBackButton = true;
        private bool _showNavigationBarLogo;
        private bool _isNetworkOffline;
        private bool _showNetworkError;
        private PopupDialogParam _dialogParam = new PopupDialogParam();
        private InfoPopupDialogParam _infoDialogParam = new InfoPopupDialogParam();

        /// <summary>
        /// Initializes a new instance of the <see cref="PageViewModelBase"/> class.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="orientationHandler">Orientation handler service.</param>
        public PageViewModelBase(
            INavigationService navigationService,
            IOrientationHandler orientationHandler)
        {
            _navigationService = navigationService;
            _orientationHandler = orientationHandler;

            // Commands are created once here. Derived constructors run afterwards and can read or
            // replace them.
            NavigationBackCommand = new Command(OnNavigateBack);
            SignOutCommand = new Command(OnSignOutTapped);
            ShowErrorDetailCommand = new Command<PopupDialogParam>(OnErrorDetailsTapped);
            MoreInformationCommand = new Command(OnMoreInformationTapped);
            EmailTappedCommand = new Command(async () => await OnHelpdeskEmailTapped());
            PhoneTappedCommand = new Command(OnHelpdeskPhoneTapped);
            DismissPopupDialogCommand = new Command(() => _navigationService.DismissPopupDialog());

            // These four are looked up through App.GetService, not passed in. The app container
            // must be able to resolve them before any page view model is constructed.
            _emailService = App.GetService<IEmailService>();
            _phoneDialer = App.GetService<IPhoneDialerService>();
            _networkService = App.GetService<INetworkService>();
            _errorLogger = App.GetService<IErrorLogger>();
        }

        /// <summary>
        /// Gets or sets the friendly error message.
        /// </summary>
        /// <value>The error message.</value>
        public string FriendlyErrorMessage
        {
            get => _friendlyErrorMessage;
            set => SetProperty(ref _friendlyErrorMessage, value);
        }

        /// <summary>
        /// Gets or sets whethe the navigation bar displayed.
        /// </summary>
        /// <value><c>true</c> if show navigation bar; otherwise, <c>false</c>.</value>
        public bool ShowNavigationBar
        {
            get => _showNavigationBar;
            set => SetProperty(ref _showNavigationBar, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether navigation bar back button is displayed or not.
        /// </summary>
        /// <value><c>true</c> if show navigation bar back button; otherwise, <c>false</c>.</value>
        public bool ShowNavigationBarBackButton
        {
            get => _showNavigationBarBackButton;
            set => SetProperty(ref _showNavigationBarBackButton, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the navigation bar logo is displayed.
        /// </summary>
        /// <value><c>true</c> if show navigation bar logo; otherwise, <c>false</c>.</value>
        public bool ShowNavigationBarLogo
        {
            get => _showNavigationBarLogo;
            set => SetProperty(ref _showNavigationBarLogo, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PageViewModelBase"/> is busy.
        /// </summary>
        /// <value><c>true</c> if is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Gets the popup dialog parameter.
        /// </summary>
        /// <value>The dialog parameter.</value>
        public PopupDialogParam DialogParam
        {
            get => _dialogParam;
            set => SetProperty(ref _dialogParam, value);
        }

        /// <summary>
        /// Gets the info popup dialog parameter.
        /// </summary>
        /// <value>The info dialog parameter.</value>
        public InfoPopupDialogParam InfoPopupDialogParam
        {
            get => _infoDialogParam;
            set => SetProperty(ref _infoDialogParam, value);
        }

        /// <summary>
        /// Gets a value indicating whether internet is unavailable.
        /// </summary>
        public bool IsNetworkOffline
        {
            get => _isNetworkOffline;
            set
            {
                SetProperty(ref _isNetworkOffline, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether internet error is displayed.
        /// </summary>
        public bool ShowNetworkError
        {
            get => _showNetworkError;

            set
            {
                SetProperty(ref _showNetworkError, value);
            }
        }

        /// <summary>
        /// Gets or sets the navigation back command.
        /// </summary>
        /// <value>The navigation back command.</value>
        public ICommand NavigationBackCommand { get; set; }

        /// <summary>
        /// Gets or sets the sign out command.
        /// </summary>
        /// <value>The sign out command.</value>
        public ICommand SignOutCommand { get; set; }

        /// <summary>
        /// Gets or sets the show error detail command.
        /// </summary>
        /// <value>The show error detail command.</value>
        public ICommand ShowErrorDetailCommand { get; set; }

        /// <summary>
        /// Gets or sets the more information button command.
        /// </summary>
        /// <value>The more information command.</value>
        public ICommand MoreInformationCommand { get; set; }

        /// <summary>
        /// Gets or sets the email tapped command.
        /// </summary>
        /// <value>The email tapped command.</value>
        public ICommand EmailTappedCommand { get; set; }

        /// <summary>
        /// Gets or sets the phone tapped command.
        /// </summary>
        /// <value>The phone tapped command.</value>
        public ICommand PhoneTappedCommand { get; set; }

        /// <summary>
        /// Gets or sets the dismiss popup dialog command.
        /// </summary>
        /// <value>The dismiss popup dialog command.</value>
        public ICommand DismissPopupDialogCommand { get; set; }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public virtual async Task Initialize()
        {
            // Asks the platform to keep the display awake.
            DeviceDisplay.KeepScreenOn = true;

            // The starting network state is read once here. Later changes arrive through
            // OnConnectivityStateChanged.
            IsNetworkOffline = !_networkService.IsNetworkAvailable;
            // The offline error is only shown on iOS. On other platforms ShowNetworkError is
            // always set to false here.
            ShowNetworkError = Device.RuntimePlatform == Device.iOS ? IsNetworkOffline : false; // show internet error only if its offline for iOS
            // Raised again so listeners are told even when the value has not changed.
            OnPropertyChanged(nameof(IsNetworkOffline));
        }

        /// <summary>
        /// Handle connectivity changed.
        /// </summary>
        /// <param name="isOnline">Internet availability.</param>
        public virtual void OnConnectivityStateChanged(bool isOnline)
        {
            IsNetworkOffline = !isOnline;
            // Same rule as in Initialize: ShowNetworkError follows IsNetworkOffline on iOS only.
            ShowNetworkError = Device.RuntimePlatform == Device.iOS ? IsNetworkOffline : false; // show internet error only if its offline for iOS
            OnPropertyChanged(nameof(IsNetworkOffline));
        }

        /// <summary>
        /// Handles navigating back action.
        /// </summary>
        public virtual async Task OnNavigatingBack()
        {
        }

        /// <summary>
        /// Overrides of OnNavigatingBack run and are awaited before the page is popped. Any cleanup
        /// that must finish before leaving belongs there.
        /// </summary>
        protected void LogError(Exception ex)
        {
            _errorLogger.Log(ex);
        }

        /// <summary>
        /// The user is marked as logged out before the login page becomes the main page, so that
        /// page never sees a signed-in user.
        /// </summary>
        protected async Task ProcessUserLogout(IUserLoginService userLoginService)
        {
            await userLoginService.ProcessLoggedUser(false);
            _navigationService.SetLoginLauncherPageAsMainPage();
        }

        /// <summary>
        /// param must not be null. Null fields on it are shown as "N/A", and a blank title falls
        /// back to the default title. errorMessage may be null. AppVersion joins version and build,
        /// e.g. version "1.4" with build "27" gives "1.4.27".
        /// </summary>
        protected void AddToErrorMessageList(InfoPopupDialogParam param, [AllowNull] System.Collections.Generic.IEnumerable<string> errorMessage, string title = "")
        {
            DialogParam = new PopupDialogParam()
            {
                Messages = errorMessage,
                Title = string.IsNullOrWhiteSpace(title) ? ErrorMessageConstants.TitleDefaultPopupMessage : title,
            };

            InfoPopupDialogParam = new InfoPopupDialogParam()
            {
                UserEmail = param.UserEmail ?? "N/A",
                CentreName = param.CentreName ?? "N/A",
                RetailerName = param.RetailerName ?? "N/A",
                AppVersion = $"{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}",
            };
        }

        /// <summary>
        /// Fresh empty objects are used rather than null, so bindings on DialogParam and
        /// InfoPopupDialogParam always have an instance to read.
        /// </summary>
        protected void ClearErrors()
        {
            DialogParam = new PopupDialogParam();
            InfoPopupDialogParam = new InfoPopupDialogParam();
        }

        /// <summary>
        /// Sign out callback.
        /// </summary>
        protected virtual void OnSignOutTapped()
        {
        }

        private async void OnErrorDetailsTapped(PopupDialogParam param)
        {
            await _navigationService.PushToPopupDialog(param);
        }

        private async void OnMoreInformationTapped()
        {
            await _navigationService.PushToInfoPopupDialog(InfoPopupDialogParam);
        }

        /// <summary>
        /// The derived hook is awaited first so the pop happens only after it completes.
        /// </summary>
        private async void OnNavigateBack()
        {
            await OnNavigatingBack();
            await _navigationService.PopPage();
        }

        private async Task OnHelpdeskEmailTapped()
        {
            await _emailService.SendEmailToHelpdeskAboutError();
        }

        private void OnHelpdeskPhoneTapped()
        {
            // If no dialer service was resolved, tapping does nothing.
            _phoneDialer?.OpenDialer(HelpdeskInfoConstants.ContactNumber);
        }

        /// <summary>
        /// Rotates to portrait mode.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual void RotatePortait()
        {
            // The portrait flag is set even when the device is already portrait. A rotation is
            // forced only from Landscape, so an Unknown orientation leaves the display as it is.
            _orientationHandler.IsPortrait = true;

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var orientation = mainDisplayInfo.Orientation;

            if (orientation == DisplayOrientation.Landscape)
            {
                _orientationHandler.ForcePortrait();
            }
        }

        /// <summary>
        /// Rotates to landscape mode.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual void RoateLandscape()
        {
            // Mirrors RotatePortait: the flag is always set, and a rotation is forced only from
            // Portrait.
            _orientationHandler.IsPortrait = false;

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var orientation = mainDisplayInfo.Orientation;

            if (orientation == DisplayOrientation.Portrait)
            {
                _orientationHandler.ForceLandscape();
            }
        }
    }
}

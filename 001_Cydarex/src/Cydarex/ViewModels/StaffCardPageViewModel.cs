/*
 * Backs the staff card (or profile) page. It fills display text from the cached retailer and user
 * info and the retailer's culture, then loads the profile photo and verification status from the
 * media manager when the device is online. The photo change path runs ChangePhotoCommand →
 * OnPhotoTapped (refused while Pending) → image cropper → OnCropSuccess → Upload, which re-encodes
 * the image as JPEG and uploads it, then GetStaffCardMediaData to refresh the page. Every network
 * method shares one pattern: IsBusy is cleared in a finally block, an UnAuthorizedException leads
 * to an alert and a logout, and any other exception is logged and added to the error list. A
 * connectivity change reloads the media info, and the four link commands open external pages in
 * the browser.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Cydarex.Enums;
using Cydarex.Exceptions;
using Cydarex.Infrastructure;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Managers;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Cydarex.ViewModels
{
    public partial class StaffCardPageViewModel : PageViewModelBase, IInitializable<StaffCardPageParam>
    {
        private readonly IStaffCardMediaManager _staffCardMediaManager;
        private readonly IFileHandler _fileHandler;
        private readonly IImageCaptureService _captureService;
        private readonly IRetailerInfoManager _retailerInfoManager;
        private readonly IErrorLogger _errorLogger;
        private readonly IMessagingHub _messagingHub;
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IUserLoginService _userLoginService;
        /// <summary>
        /// Set only in InitializeWithParam. It is assigned directly rather than through
        /// SetProperty, so UserHasClaim raises no change notification when it changes.
        /// </summary>
        private bool _userHasClaim;
        private string _navigationBarTitle;
        private string _retailerName;
        private string _centreName;
        private bool _isCentreMK;
        private ImageSource _profileImageSource;
        private ProfileVerificationStatus _verificationStatus;
        private string _verificationStatusText;
        private string _fullName;
        private string _email;
        private string _language;
        private string _currency;
        private string _appVersion;
        private bool _isVerified;
        private string _appEnvironment;
        private Color _verificationStatusTextColor;
        private Color _verificationStatusTextBGColor;
        private Color _defaultImageBGColor;
        private Color _defaultImageColor;

        public StaffCardPageViewModel(
            IOrientationHandler orientationHandler,
            IStaffCardMediaManager staffCardMediaManager,
            IFileHandler fileHandler,
            IImageCaptureService captureService,
            IRetailerInfoManager retailerInfoManager,
            IErrorLogger errorLogger,
            IMessagingHub messagingHub,
            IUserInfoManager userInfoManager,
            INavigationService navigationService,
            IUserDialogs userDialogs,
            IEnvironmentConfiguration configuration, IUserLoginService userLoginService) : base(navigationService, orientationHandler)
        {
            _staffCardMediaManager = staffCardMediaManager;
            _fileHandler = fileHandler;
            _captureService = captureService;
            _retailerInfoManager = retailerInfoManager;
            _errorLogger = errorLogger;
            _messagingHub = messagingHub;
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _userLoginService = userLoginService;
            // Default text for the base class's error handling, used until something replaces it.
            FriendlyErrorMessage = Constants.ErrorMessageConstants.MessageGenericRetryAgain;
            ShowNavigationBar = true;
            // The command parameter is the page the cropper is shown over. The handler is
            // marshalled to the main thread because the cropper and alerts present UI.
            ChangePhotoCommand = new Command<Page>((Page page) => Device.BeginInvokeOnMainThread(async () => await OnPhotoTapped(page)));
            NavigateToAboutUsCommand = new Command(() => OnNavigateToAboutUs());
            NavigateToTermsOfUseCommand = new Command(() => OnNavigateToTermsOfUse());
            NavigateToPrivacyPolicyCommand = new Command(() => OnNavigateToPrivacyPolicy());
            NavigateToSupportCommand = new Command(() => OnNavigateToSupport());
            // Taken once from the environment configuration at construction and never updated
            // afterwards.
            AppEnvironment = configuration.DisplayText;
        }

        /// <summary>
        /// Command for changing the profile photo
        /// </summary>
        public ICommand ChangePhotoCommand { get; set; }

        /// <summary>
        /// Command for showing about us page
        /// </summary>
        public ICommand NavigateToAboutUsCommand { get; set; }

        /// <summary>
        /// Command for showing terms of use page
        /// </summary>
        public ICommand NavigateToTermsOfUseCommand { get; set; }

        /// <summary>
        /// Command for showing privacy policy page
        /// </summary>
        public ICommand NavigateToPrivacyPolicyCommand { get; set; }

        /// <summary>
        /// Command for showing support page
        /// </summary>
        public ICommand NavigateToSupportCommand { get; set; }

        /// <summary>
        /// Navigation bar
        /// </summary>
        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }

        /// <summary>
        /// Retailer Name
        /// </summary>
        public string RetailerName
        {
            get => _retailerName;
            set => SetProperty(ref _retailerName, value);
        }

        /// <summary>
        /// Centre Name
        /// </summary>
        public string CentreName
        {
            get => _centreName;
            set => SetProperty(ref _centreName, value);
        }

        /// <summary>
        /// Copied from the retailer info's IsCentreCMK in InitializeWithParam.
        /// </summary>
        public bool IsCentreMK { get => _isCentreMK; set => SetProperty(ref _isCentreMK, value); }

        /// <summary>
        /// Profile image of the user
        /// </summary>
        public ImageSource ProfileImageSource
        {
            get => _profileImageSource;
            set => SetProperty(ref _profileImageSource, value);
        }

        /// <summary>
        /// Verification status of the profile image
        /// </summary>
        public ProfileVerificationStatus VerificationStatus
        {
            get => _verificationStatus;
            set => SetProperty(ref _verificationStatus, value);
        }

        /// <summary>
        /// Verification status text
        /// </summary>
        public string VerificationStatusText
        {
            get => _verificationStatusText;
            set => SetProperty(ref _verificationStatusText, value);
        }

        /// <summary>
        /// Verification status text color
        /// </summary>
        public Color VerificationStatusTextColor
        {
            get => _verificationStatusTextColor;
            set => SetProperty(ref _verificationStatusTextColor, value);
        }

        /// <summary>
        /// Verification status background color
        /// </summary>
        public Color VerificationStatusTextBGColor
        {
            get => _verificationStatusTextBGColor;
            set => SetProperty(ref _verificationStatusTextBGColor, value);
        }

        /// <summary>
        /// Full name of the user
        /// </summary>
        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value);
        }

        /// <summary>
        /// Email of the user
        /// </summary>
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        /// <summary>
        /// ISO Language (en-GB)
        /// </summary>
        public string Language
        {
            get => _language;
            set => SetProperty(ref _language, value);
        }

        /// <summary>
        /// Currency name and symbol
        /// </summary>
        public string Currency
        {
            get => _currency;
            set => SetProperty(ref _currency, value);
        }

        /// <summary>
        /// Application Version
        /// </summary>
        public string AppVersion
        {
            get => _appVersion;
            set => SetProperty(ref _appVersion, value);
        }

        /// <summary>
        /// Flag that determines if to show staff card or not based on the claims of the user
        /// </summary>
        public bool UserHasClaim => _userHasClaim;

        /// <inheritdoc/>
        public string SubscriberId => nameof(StaffCardPageViewModel);

        /// <summary>
        /// Default background color of the image
        /// </summary>
        public Color DefaultImageBGColor
        {
            get => _defaultImageBGColor;
            set => SetProperty(ref _defaultImageBGColor, value);
        }

        /// <summary>
        /// Default image color 
        /// </summary>
        public Color DefaultImageColor
        {
            get => _defaultImageColor;
            set => SetProperty(ref _defaultImageColor, value);
        }

        /// <summary>
        /// Flag that determines if the profile photo is verified
        /// </summary>
        public bool IsVerified
        {
            get => _isVerified;
            set => SetProperty(ref _isVerified, value);
        }

        /// <summary>
        /// The web environment
        /// </summary>
        public string AppEnvironment
        {
            get => _appEnvironment;
            set => SetProperty(ref _appEnvironment, value);
        }

        /// <inheritdoc />
        public override async void OnConnectivityStateChanged(bool isOnline)
        {
            // Declared async void because it overrides a void base method, so callers cannot await
            // the reload. LoadStaffcardMediaInfo returns at once while offline, so only a change
            // to online actually fetches data.
            base.OnConnectivityStateChanged(isOnline);
            await LoadStaffcardMediaInfo();
        }

        /// <inheritdoc />
        public async Task InitializeWithParam(StaffCardPageParam param = null)
        {
            // Reads the already-cached retailer and user info; nothing is fetched here.
            var retailerInfo = _retailerInfoManager.RetailerInfo;
            RetailerName = retailerInfo.RetailerName;
            var userInfo = _userInfoManager.UserInfo;
            // For example, FirstName "Ann" and Surname "Lee" give "Ann Lee".
            FullName = $"{userInfo.FirstName} {userInfo.Surname}";
            CentreName = retailerInfo.CentreName;
            IsCentreMK = retailerInfo.IsCentreCMK;
            Email = userInfo.Email;
            // The claim decides the title: the staff card string when true, the profile string
            // when false.
            _userHasClaim = param.UserHasClaim;
            NavigationBarTitle = _userHasClaim ? AppResourceManager.GetLocalizedString(Constants.LanguageConstants.SCStaffCard) : AppResourceManager.GetLocalizedString(Constants.LanguageConstants.SCProfile);

            var culture = App.RetailerInfo?.CultureInfo;
            // RegionInfo is built from the culture's name. For "en-GB", Language becomes "en-GB |
            // English (United Kingdom)" and Currency becomes the region's English currency name
            // followed by "(£)".
            var currency = new RegionInfo(culture.Name);
            Language = string.Concat(culture.Name, " | ", culture.EnglishName);
            Currency = $"{currency.CurrencyEnglishName} ({culture.NumberFormat.CurrencySymbol})";
            // Joins version and build with a dot. For example, version "2.1" and build "45" give
            // "2.1.45".
            AppVersion = $"{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}";
            // Lighter placeholder colours for when there is no photo. SetVerificationStatus
            // overrides them with darker ones for Pending.
            DefaultImageBGColor = App.GetResource<Color>("LightGray4");
            DefaultImageColor = App.GetResource<Color>("DarkGray5");
            // When offline, the status and image supplied by the caller in param are shown. When
            // online, they are fetched, and the fetched values replace the defaults.
            if (IsNetworkOffline)
            {
                SetVerificationStatus(param.VerificationStatus);
                ProfileImageSource = param.ProfileImage;
            }
            else
            {
                await LoadStaffcardMediaInfo().ConfigureAwait(false);
            }
        }
        protected override void OnSignOutTapped()
        {
            // Registers SignUserOut as the action of a sign-out confirmation dialog and then shows
            // the dialog.
            new SignOutConfirmDialog(_userDialogs).SetSignOutAction(async () =>
            {
                await SignUserOut();
            }).ShowConfirmDialog();
        }

        private async Task LoadStaffcardMediaInfo()
        {
            // Returns before IsBusy is touched, so an offline call leaves the busy state as it
            // was.
            if (IsNetworkOffline) return;
            IsBusy = true;
            try
            {
                // The logout is deferred until after the inner try/catch. This keeps any exception
                // from the alert or logout out of the generic handler below, and the outer finally
                // still clears IsBusy.
                var authRedirect = false;
                try
                {
                    var staffCardMediaData = await _staffCardMediaManager.GetMediaData();
                    // Only a non-empty byte array replaces the image, so a missing or empty photo
                    // keeps whatever was shown before.
                    if (staffCardMediaData?.PhotoBytes?.Length > 0)
                    {
                        // The factory creates a new MemoryStream over the same bytes each time the
                        // image source is read.
                        ProfileImageSource = ImageSource.FromStream(() => new MemoryStream(staffCardMediaData.PhotoBytes));
                    }
                    SetVerificationStatus(staffCardMediaData.VerificationStatus);
                }
                catch (UnAuthorizedException)
                {
                    authRedirect = true;
                }
                catch (Exception ex)
                {
                    // Context for the error report. Each missing value falls back to "N/A".
                    var infoParam = new InfoPopupDialogParam { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                    _errorLogger.Log(ex);
                    AddToErrorMessageList(infoParam, new[] { ex.Message });
                }
                if (authRedirect)
                {
                    await _userDialogs.AlertAsync(Constants.ErrorMessageConstants.MessageUnauthenticated, Constants.ErrorMessageConstants.TitleApiRequest);
                    await ProcessUserLogout(_userLoginService);
                }
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Maps a status to text, colours and IsVerified. Verified gives the fully-verified text,
        /// the Green2/Green4 colours and IsVerified true. Pending gives the pending-approval text
        /// and the Primary3/Primary7 colours, and also switches the placeholder image to darker
        /// greys. Any other status gives the set-up-card text with the Primary colours. This method
        /// never restores the lighter placeholder colours.
        /// </summary>
        private void SetVerificationStatus(ProfileVerificationStatus status)
        {
            VerificationStatus = status;
            VerificationStatusText = VerificationStatus == ProfileVerificationStatus.Verified ? AppResourceManager.GetLocalizedString(Constants.LanguageConstants.SCFullyVerified) : VerificationStatus == ProfileVerificationStatus.Pending ? AppResourceManager.GetLocalizedString(Constants.LanguageConstants.SCPendingApproval) : AppResourceManager.GetLocalizedString(Constants.LanguageConstants.SCSetupCard);
            VerificationStatusTextColor = VerificationStatus == ProfileVerificationStatus.Verified ? App.GetResource<Color>("Green2") : App.GetResource<Color>("Primary3");
            VerificationStatusTextBGColor = VerificationStatus == ProfileVerificationStatus.Verified ? App.GetResource<Color>("Green4") : App.GetResource<Color>("Primary7");
            IsVerified = VerificationStatus == ProfileVerificationStatus.Verified;
            if (VerificationStatus == ProfileVerificationStatus.Pending)
            {
                DefaultImageBGColor = App.GetResource<Color>("DarkGray7");
                DefaultImageColor = App.GetResource<Color>("DarkGray6");
            }
        }

        /// <summary>
        /// Clears earlier errors before logging out, so only a failure of this logout is listed.
        /// The error context here comes from App.RetailerInfo rather than this view model's
        /// properties.
        /// </summary>
        private async Task SignUserOut()
        {
            try
            {
                IsBusy = true;
                ClearErrors();
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                var infoParam = new InfoPopupDialogParam { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = App.RetailerInfo?.CentreName.ToString() ?? "N/A", RetailerName = App.RetailerInfo?.RetailerName.ToString() ?? "N/A" };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Reads the cropped file, decodes it with SkiaSharp and re-encodes it as JPEG at quality
        /// 50 (on a 0–100 scale) into a fixed file under local application data. That file is the
        /// one uploaded.
        /// </summary>
        private async Task Upload(string filename)
        {
            try
            {
                var authRedirect = false;
                try
                {
                    // Returning here still runs the outer finally, so IsBusy ends up false even
                    // though it was never set true.
                    if (IsNetworkOffline) return;
                    IsBusy = true;
                    var bytes = _fileHandler.ReadAllBytes(filename);
                    // The fixed file name means each upload overwrites the previous re-encoded
                    // photo.
                    var croppedfilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "sb360_profile_photo.jpg");
                    using (var stream = new MemoryStream(bytes))
                    {
                        var bitmap = SkiaSharp.SKBitmap.Decode(stream);
                        await _fileHandler.SaveBitmap(bitmap, croppedfilename, SkiaSharp.SKEncodedImageFormat.Jpeg, 50);
                    }
                    var result = await _staffCardMediaManager.UploadPhoto(croppedfilename);
                    // A result that is not successful shows nothing and does not broadcast.
                    if (result.IsSuccess)
                    {
                        var dialogParam = new SuccessDialogParam { ContentText = "Your photo is now being reviewed. We will notify you once it has been approved.", HeaderText = "Upload Successful", DismissText = "Ok", DismissCommand = DismissPopupDialogCommand };
                        await _navigationService.PushToSuccessDialog(dialogParam);
                        // Runs after the success dialog has been pushed, telling subscribers that
                        // a new photo was submitted.
                        BroadcastPhotoSubmitted();
                    }
                }
                catch (UnAuthorizedException)
                {
                    authRedirect = true;
                }
                catch (Exception ex)
                {
                    var infoParam = new InfoPopupDialogParam { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                    _errorLogger.Log(ex);
                    AddToErrorMessageList(infoParam, new[] { ex.Message });
                }
                if (authRedirect)
                {
                    await _userDialogs.AlertAsync(Constants.ErrorMessageConstants.MessageUnauthenticated, Constants.ErrorMessageConstants.TitleApiRequest);
                    await ProcessUserLogout(_userLoginService);
                }
            }
            finally { IsBusy = false; }
        }

        private void BroadcastPhotoSubmitted()
        {
            // The message carries no payload; subscribers react only to its name.
            _messagingHub.BroadcastMessage("ProfilePhotoSubmitted", null);
        }

        /// <summary>
        /// Refreshes the photo and status after an upload. It follows the same busy, unauthorised
        /// and error handling as LoadStaffcardMediaInfo, but it has no offline check and uses
        /// SetImage.
        /// </summary>
        private async Task GetStaffCardMediaData()
        {
            try
            {
                var authRedirect = false;
                try
                {
                    IsBusy = true;
                    var staffCardData = await _staffCardMediaManager.GetMediaData();
                    SetImage(staffCardData?.PhotoBytes);
                    SetVerificationStatus(staffCardData.VerificationStatus);
                }
                catch (UnAuthorizedException)
                {
                    authRedirect = true;
                }
                catch (Exception ex)
                {
                    var infoParam = new InfoPopupDialogParam { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                    _errorLogger.Log(ex);
                    AddToErrorMessageList(infoParam, new[] { ex.Message });
                }
                if (authRedirect)
                {
                    await _userDialogs.AlertAsync(Constants.ErrorMessageConstants.MessageUnauthenticated, Constants.ErrorMessageConstants.TitleApiRequest);
                    await ProcessUserLogout(_userLoginService);
                }
            }
            finally { IsBusy = false; }
        }

        private void SetImage(byte[] imageByte)
        {
            // Null or empty bytes leave the current image unchanged.
            if (imageByte?.Length > 0)
            {
                ProfileImageSource = ImageSource.FromStream(() => new MemoryStream(imageByte));
            }
        }

        private async Task OnPhotoTapped(Page page)
        {
            // While a photo is Pending approval, another upload is refused with an alert.
            if (VerificationStatus == ProfileVerificationStatus.Pending)
            {
                await _userDialogs.AlertAsync(Constants.ErrorMessageConstants.MessagePhotoAlreadySubmitted, null, "Ok");
                return;
            }
            // A 1:1 rectangular crop. Results come back through the Success and Faiure callbacks,
            // not as a return value.
            var cropper = new Stormlion.ImageCropper.ImageCropper
            {
                PageTitle = "Staff Card",
                AspectRatioX = 1,
                AspectRatioY = 1,
                CropShape = Stormlion.ImageCropper.ImageCropper.CropShapeType.Rectangle,
                CropButtonTitle = "Confirm",
                CancelButtonTitle = "Cancel",
                SelectSourceTitle = "Select Method",
                TakePhotoTitle = "Take a Photo",
                PhotoLibraryTitle = "Open Gallery",
                Success = OnCropSuccess,
                Faiure = OnCropFailure
            };
            // Returns as soon as the cropper is shown. The upload happens later in OnCropSuccess.
            cropper.Show(page);
        }

        private Task OnNavigateToAboutUs()
        {
            var aboutUsLink = "https://www.company.example/uk/products/footfall-analytics/";
            // Opens the link in the system-preferred browser on the main thread. The command
            // wrapper discards the returned Task, so failures are not observed here.
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                return Browser.OpenAsync(aboutUsLink, BrowserLaunchMode.SystemPreferred);
            });
        }

        private Task OnNavigateToTermsOfUse()
        {
            var termsOfUseLink = "https://www.company.example/portal-terms-of-use/";
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                return Browser.OpenAsync(termsOfUseLink, BrowserLaunchMode.SystemPreferred);
            });
        }

        private Task OnNavigateToPrivacyPolicy()
        {
            var privacyPolicyLink = "https://www.company.example/privacy-policy/";
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                return Browser.OpenAsync(privacyPolicyLink, BrowserLaunchMode.SystemPreferred);
            });
        }

        private Task OnNavigateToSupport()
        {
            var supportLink = "https://www.company.example/uk/contact-support/";
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                return Browser.OpenAsync(supportLink, BrowserLaunchMode.SystemPreferred);
            });
        }

        private void OnCropFailure(Stormlion.ImageCropper.ImageCropper.ResultErrorType errorType)
        {
            // Maps the cropper's error to alert text. NotSupported and UserCancelled return
            // silently, and any value not listed leaves the text empty, so no alert appears.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var error = string.Empty;
                switch (errorType)
                {
                    case Stormlion.ImageCropper.ImageCropper.ResultErrorType.CaptureFailed:
                        error = "Capture Not Supported.";
                        break;
                    case Stormlion.ImageCropper.ImageCropper.ResultErrorType.CropFailed:
                    case Stormlion.ImageCropper.ImageCropper.ResultErrorType.LoadFailed:
                        error = "Unknown error encountered while cropping the image.";
                        break;
                    case Stormlion.ImageCropper.ImageCropper.ResultErrorType.NotSupported:
                    case Stormlion.ImageCropper.ImageCropper.ResultErrorType.UserCancelled:
                        return;
                }
                if (!string.IsNullOrEmpty(error))
                {
                    // Waits 500 ms before the alert is shown.
                    await Task.Delay(500);
                    await _userDialogs.AlertAsync(error);
                }
            });
        }

        private void OnCropSuccess(string resultImageFile)
        {
            // Upload is awaited before the refresh, so the refresh runs after every upload
            // attempt, whatever its outcome.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Upload(resultImageFile);
                await GetStaffCardMediaData();
            });
        }
    }
}

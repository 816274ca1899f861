/*
 * Drives a password-change screen whose view binds to username, old, new and confirm password
 * fields, three masking flags, and commands that toggle masking, return to the login launcher page
 * or submit the change. On Initialize, the fields are prefilled on the main thread, either from a
 * stored app link's query string or from a stored username and secure-storage password. After
 * that, all preferences and the stored password are cleared. Submitting checks that all four
 * fields are filled and the two new entries match before handing username, old and new password to
 * the authentication manager, and every outcome is reported with a toast.
 */
using Cydarex.Constants;
using Cydarex.Managers;
using Cydarex.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Web;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Cydarex.ViewModels
{
    public class ResetPasswordPageViewModel : PageViewModelBase
    {
        private readonly IAuthenticationManager _authenticationManager;
        private readonly
        INavigationService _navigationService;
        private readonly Acr.UserDialogs.IUserDialogs _userDialogs;

        private string _navigationBarTitle;
        private string _username;
        private string _oldPassword;
        private string _newPassword;
        private string _confirmPassword;
        /// <summary>
        /// Set by LoadProperties to true only when no old password could be prefilled, so the view
        /// can offer manual entry.
        /// </summary>
        private bool _showOldPassword;
        /// <summary>
        /// These three flags start true in the constructor, so every password field begins masked.
        /// </summary>
        private bool _isHideOldPassword;
        private bool _isHideNewPassword;
        private bool _isHideConfirmPassword;

        public ResetPasswordPageViewModel(IOrientationHandler orientationHandler,
                                          Acr.UserDialogs.IUserDialogs userDialogs,
                                          INavigationService navigationService,
                                          IAuthenticationManager authenticationManager) : base(navigationService, orientationHandler)
        {
            _userDialogs = userDialogs;
            _navigationService = navigationService;
            _authenticationManager = authenticationManager;

            //set orientation
            RotatePortait();
            ShowNavigationBar = true;
            NavigationBarTitle = "Reset Password";
            // Each Show*Command flips its matching flag, so the first tap reveals the text and the
            // next tap masks it again.
            IsHideOldPassword = true;
            IsHideNewPassword = true;
            IsHideConfirmPassword = true;
            ShowOldPasswordCommand = new Command(() => DisplayOldPassword());
            ShowNewPasswordCommand = new Command(() => DisplayNewPassword());
            ShowConfirmPasswordCommand = new Command(() => DisplayConfirmPassword());
            NavigateToLoginPageCommand = new Command(() => NavigateToLoginPage());
            // The awaited ResetPassword catches failures from the authentication call itself and
            // reports them as toasts.
            ResetPasswordCommand = new Command(async () =>
            {
                await ResetPassword();
            });
        }

        public ICommand ShowOldPasswordCommand { get; set; }
        public ICommand ShowNewPasswordCommand { get; set; }
        public ICommand ShowConfirmPasswordCommand { get; set; }
        public ICommand NavigateToLoginPageCommand { get; set; }
        public ICommand ResetPasswordCommand { get; set; }

        /// <summary>
        /// Joins the version and the build, so version 1.2 with build 34 gives "1.2.34".
        /// </summary>
        public string AppVersion => $"{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}";

        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string OldPassword
        {
            get => _oldPassword;
            set => SetProperty(ref _oldPassword, value);
        }

        public string NewPassword
        {
            get => _newPassword;
            set => SetProperty(ref _newPassword, value);
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
        }

        public bool ShowOldPassword
        {
            get => _showOldPassword;
            set => SetProperty(ref _showOldPassword, value);
        }
        public bool IsHideOldPassword
        {
            get => _isHideOldPassword;
            set => SetProperty(ref _isHideOldPassword, value);
        }
        public bool IsHideNewPassword
        {
            get => _isHideNewPassword;
            set => SetProperty(ref _isHideNewPassword, value);
        }
        public bool IsHideConfirmPassword
        {
            get => _isHideConfirmPassword;
            set => SetProperty(ref _isHideConfirmPassword, value);
        }

        private void DisplayOldPassword()
        {
            IsHideOldPassword = !IsHideOldPassword;
        }

        private void DisplayNewPassword()
        {
            IsHideNewPassword = !IsHideNewPassword;
        }

        private void DisplayConfirmPassword()
        {
            IsHideConfirmPassword = !IsHideConfirmPassword;
        }

        /// <summary>
        /// Returns a completed task at once while the real work is queued on the main thread, so a
        /// caller awaiting Initialize does not wait for the fields to be prefilled.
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

        private async Task LoadProperties()
        {
            string AppLink = Preferences.Get("Applink", string.Empty);
            // These locals hide the fields of the same name, so the values assigned below reach
            // the view only through the Username and OldPassword properties.
            string _username = Preferences.Get("Username", string.Empty);
            string _oldPassword = await SecureStorage.GetAsync("Password");

            //Check if the app was opened from a deep linking
            if (!string.IsNullOrEmpty(AppLink))
            {
                var url = new Uri(AppLink.ToString());
                string queryString = url.Query;
                // ParseQueryString URL-decodes each value and returns null for a missing key, so
                // "?u=a1" sets Username to "a1" and OldPassword to null.
                NameValueCollection deepLinkParameters = HttpUtility.ParseQueryString(queryString);
                string username = deepLinkParameters["u"];
                string password = deepLinkParameters["p"];
                Username = username;
                OldPassword = password;
            }
            else
            {
                //Check if the app was opened using the notification 
                if (!string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_oldPassword))
                {
                    Username = _username;
                    OldPassword = _oldPassword;
                }
            }

            // Evaluated after either branch, so it reflects whatever ended up in OldPassword,
            // including a null from a link without "p".
            ShowOldPassword = string.IsNullOrEmpty(OldPassword);

            //Clear preferences
            Preferences.Clear();
            SecureStorage.Remove("Password");
        }

        private async Task ResetPassword()
        {
            // IsBusy is reset on every path below: in the finally block after the service call, or
            // before each validation toast.
            IsBusy = true;
            if (IsRequiredFieldsFilled())
            {
                if (IsPasswordMatched())
                {
                    try
                    {
                        // Reached only with all four fields non-empty and the new and confirm
                        // entries equal; a false result and an exception both leave the user on
                        // this page.
                        var isPasswordResetSuccessful = await _authenticationManager.CognitoUserResetPassword(Username, OldPassword, NewPassword);
                        if (isPasswordResetSuccessful)
                        {
                            _userDialogs.Toast("Successfully updated your password.");
                            // On success the login launcher becomes the main page, the same target
                            // as NavigateToLoginPageCommand.
                            _navigationService.SetLoginLauncherPageAsMainPage();
                        }
                        else
                        {
                            _userDialogs.Toast(ErrorMessageConstants.MessageGenericError);
                        }
                    }
                    catch (Exception ex)
                    {
                        _userDialogs.Toast(ex.Message);
                        LogError(ex);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
                else
                {
                    IsBusy = false;
                    _userDialogs.Toast("Confirm password does not match your new password.");
                }
            }
            else
            {
                IsBusy = false;
                // Reports only the first empty field in the order username, old, new, confirm;
                // with both new fields empty, only the new-password message appears.
                if (string.IsNullOrEmpty(Username))
                {
                    _userDialogs.Toast("Invalid username.");
                }
                else if (string.IsNullOrEmpty(OldPassword))
                {
                    _userDialogs.Toast("Please enter old password.");
                }
                else if (string.IsNullOrEmpty(NewPassword))
                {
                    _userDialogs.Toast("Please enter new password.");
                }
                else if (string.IsNullOrEmpty(ConfirmPassword))
                {
                    _userDialogs.Toast("Please enter confirm password.");
                }
                else
                {
                    _userDialogs.Toast("Please fill the required field(s).");
                }
            }
        }

        private void NavigateToLoginPage()
        {
            _navigationService.SetLoginLauncherPageAsMainPage();
        }

        private bool IsRequiredFieldsFilled()
        {
            // Uses IsNullOrEmpty, so whitespace-only entries count as filled.
            if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(OldPassword) && !string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(ConfirmPassword))
            {
                return true;
            }
            return false;
        }

        private bool IsPasswordMatched()
        {
            // String equality here is ordinal and case-sensitive, so "Abc" and "abc" do not match.
            if (NewPassword == ConfirmPassword)
            {
                return true;
            }
            return false;
        }
    }
}

/*
 * Handles the final step of resetting a forgotten password. The username arrives through the
 * navigation parameter, and the user types the reset code and a new password twice, with toggles
 * to show or hide each password field. ChangePassword checks locally that every field is filled
 * and that both passwords match before calling ConfirmForgotPassword. An OK response makes the
 * login launcher the main page; any other response or an exception shows a toast. If fields are
 * missing, the toast names the first empty one, checked in the order username, reset code, new
 * password, confirm password.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Amazon.CognitoIdentityProvider.Model;
using Cydarex.Infrastructure;
using Cydarex.Managers;
using Cydarex.Models.Entities;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Navigation sets this up through InitializeWithParam, which pre-fills the username.
    /// </summary>
    public class ForgotPasswordPageViewModel : PageViewModelBase, IInitializable<ForgotPasswordPageParam>
    {
        private readonly IAuthenticationManager _authenticationManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private string _navigationBarTitle;
        private string _username;
        private string _resetCode;
        private string _newPassword;
        private string _confirmPassword;
        /// <summary>
        /// True means the matching password field is hidden. Both flags start as true in the
        /// constructor and are flipped by the show commands.
        /// </summary>
        private bool _isHideNewPassword;
        private bool _isHideConfirmPassword;

        public ForgotPasswordPageViewModel(IOrientationHandler orientationHandler,
                                           IUserDialogs userDialogs,
                                           INavigationService navigationService,
                                           IAuthenticationManager authenticationManager)
             : base(navigationService, orientationHandler)
        {
            _userDialogs = userDialogs;
            _navigationService = navigationService;
            _authenticationManager = authenticationManager;

            ShowNavigationBar = true;
            NavigationBarTitle = "Forgot Password";
            RotatePortait();
            IsHideNewPassword = true;
            IsHideConfirmPassword = true;
            // Each command flips one visibility flag and leaves the other field unchanged.
            ShowNewPasswordCommand = new Command(() => DisplayNewPassword());
            ShowConfirmPasswordCommand = new Command(() => DisplayConfirmPassword());
            ChangePasswordCommand = new Command(async () =>
            {
                await ChangePassword();
            });
        }

        #region Public Properties

        public ICommand ShowNewPasswordCommand { get; set; }
        public ICommand ShowConfirmPasswordCommand { get; set; }
        public ICommand ChangePasswordCommand { get; set; }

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

        public string ResetCode
        {
            get => _resetCode;
            set => SetProperty(ref _resetCode, value);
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

        #endregion Public Properties


        #region Private Methods

        private void DisplayNewPassword()
        {
            IsHideNewPassword = !IsHideNewPassword;
        }

        private void DisplayConfirmPassword()
        {
            IsHideConfirmPassword = !IsHideConfirmPassword;
        }

        #endregion Private Methods

        /// <summary>
        /// A null param leaves Username as it is, so the user cannot fill it in here and validation
        /// will report "Invalid username."
        /// </summary>
        public Task InitializeWithParam(ForgotPasswordPageParam param = null)
        {
            if (param != null)
            {
                Username = param.Email;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// IsBusy is set to true up front and cleared on every path: in the finally block after the
        /// server call, or before the toast when validation fails. Success requires a non-null
        /// response with an OK status code. Any other response shows the generic error, and an
        /// exception shows its own message.
        /// </summary>
        private async Task ChangePassword()
        {
            IsBusy = true;
            if (IsRequiredFieldsFilled())
            {
                if (IsPasswordMatched())
                {
                    try
                    {
                        var forgotPasswordResponse = await _authenticationManager.ConfirmForgotPassword(ResetCode, Username, NewPassword);

                        if (forgotPasswordResponse != null && forgotPasswordResponse.HttpStatusCode == System.Net.HttpStatusCode.OK)
                        {
                            _userDialogs.Toast("Successfully change your password.");
                            // Makes the login launcher the main page, so the user signs in again
                            // with the new password.
                            _navigationService.SetLoginLauncherPageAsMainPage();                            
                        }
                        else
                        {
                            _userDialogs.Toast(Constants.ErrorMessageConstants.MessageGenericError);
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
                // The checks run in field order, so only the first empty field is reported, even
                // when several are empty.
                IsBusy = false;
                if (string.IsNullOrEmpty(Username))
                {
                    _userDialogs.Toast("Invalid username.");
                }
                else if (string.IsNullOrEmpty(ResetCode))
                {
                    _userDialogs.Toast("Please enter reset code.");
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

        /// <summary>
        /// Treats null and "" as missing. A value made only of whitespace counts as filled.
        /// </summary>
        private bool IsRequiredFieldsFilled()
        {
            if (!string.IsNullOrEmpty(Username) &&
                !string.IsNullOrEmpty(ResetCode) &&
                !string.IsNullOrEmpty(NewPassword) &&
                !string.IsNullOrEmpty(ConfirmPassword))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses string ==, which compares exactly and is case-sensitive, so "Abc" and "abc" do not
        /// match.
        /// </summary>
        private bool IsPasswordMatched()
        {
            if (NewPassword == ConfirmPassword)
            {
                return true;
            }

            return false;
        }


    }
}

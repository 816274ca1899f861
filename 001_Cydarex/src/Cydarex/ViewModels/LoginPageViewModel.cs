/*
 * Drives the sign-in screen. It loads any remembered email and password from secure storage and
 * validates the two fields. It then authenticates against Cognito through the authentication
 * manager and, on success, runs post-login setup before showing the menu home page. That setup
 * covers the logged-in user, push-notification topic subscriptions and GraphQL subscriptions.
 * Errors either show a toast or replace the main page with an error page, and any sign-in attempt
 * that does not complete logs out a user who is already logged in. A prompt-based forgot-password
 * flow also starts here.
 */
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Managers;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Webservice;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Amazon.CognitoIdentityProvider.Model;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Preferences = Xamarin.Essentials.Preferences;

namespace Cydarex.ViewModels
{
    public class LoginPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Used both to authenticate and, through IsUserLoggedIn, to decide whether a failed
        /// sign-in must log the user out.
        /// </summary>
        private readonly IAuthenticationManager _authenticationManager;
        private readonly INavigationService _navigationService;
        private readonly IUserLoginService _userLoginService;
        private readonly INotificationsService _notificationsService;
        private readonly ISalesApiClientService _salesApiClientService;
        private readonly IUserDialogs _userDialogs;
        private readonly IEnvironmentConfiguration _configuration;
        private readonly IMonkeyCacheWrapper _monkeyCache;
        private readonly IRetailerInfoManager _retailerInfo;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IUserInfoManager _userInfoManager;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Backing fields for the bindable properties below; each setter goes through SetProperty.
        /// </summary>
        private string _email;
        private string _password;
        private bool _isRemembered;
        private bool _isHidePassword;

        /// <summary>
        /// RotatePortait is called before the commands are created. The commands wrap async
        /// methods, so each button press starts its own task and nothing waits for it.
        /// </summary>
        public LoginPageViewModel(IOrientationHandler orientationHandler,
            INavigationService navigationService,
            IUserLoginService userLoginService,
            INotificationsService notificationsService,
            ISalesApiClientService salesApiClientService,
            IUserDialogs userDialogs,
            IEnvironmentConfiguration configuration,
            IMonkeyCacheWrapper monkeyCache,
            IRetailerInfoManager retailerInfo,
            IErrorLogger errorLogger,
            IGraphQLManager graphQLManager, 
            IUserInfoManager userInfoManager, 
            IAuthenticationManager authenticationManager)
            : base(navigationService, orientationHandler)
        {
            _navigationService = navigationService;
            _userLoginService = userLoginService;
            _notificationsService = notificationsService;
            _salesApiClientService = salesApiClientService;
            _userDialogs = userDialogs;
            _errorLogger = errorLogger;
            _configuration = configuration;
            _monkeyCache = monkeyCache;
            _retailerInfo = retailerInfo;
            _graphQLManager = graphQLManager;
            _userInfoManager = userInfoManager;
            _authenticationManager = authenticationManager;

            RotatePortait();
            SigninCommand = new Command(async () => await UserSignIn());
            ShowPasswordCommand = new Command(() => DisplayPassword());
            ForgotPasswordCommand = new Command(async () => await OpenForgotPasswordDialog());
        }

        public ICommand SigninCommand { get; set; }
        public ICommand ShowPasswordCommand { get; set; }
        public ICommand ForgotPasswordCommand { get; set; }

        /// <summary>
        /// Joins version and build with a dot, e.g. version "1.4" and build "27" give "1.4.27".
        /// </summary>
        public string AppVersion => $"{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}";

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public bool IsRemembered
        {
            get => _isRemembered;
            set => SetProperty(ref _isRemembered, value);
        }

        public bool IsHidePassword
        {
            get => _isHidePassword;
            set => SetProperty(ref _isHidePassword, value);
        }

        /// <summary>
        /// Returns a completed task at once while the real work is queued on the main thread, so a
        /// caller awaiting Initialize does not wait for base.Initialize or LoadProperties to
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
        /// Hides the password by default and pre-fills the fields from secure storage. Missing or
        /// empty stored values leave the current Email or Password unchanged. Any failure is only
        /// logged, so the page still shows with empty fields.
        /// </summary>
        private async Task LoadProperties()
        {
            try
            {
                IsHidePassword = true;

                var email = await SecureStorage.GetAsync("email");
                var password = await SecureStorage.GetAsync("password");

                if (!string.IsNullOrEmpty(email))
                {
                    Email = email;
                }

                if (!string.IsNullOrEmpty(password))
                {
                    Password = password;
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// Entry point for the sign-in command. isLoginSuccessful starts false and becomes true
        /// only when AuthenticateCognitoUser returns without throwing. Any exception therefore
        /// leads to LogoutIfLoggedIn after the busy flag is cleared.
        /// </summary>
        private async Task UserSignIn()
        {
            IsBusy = true;
            var isLoginSuccessful = false;
            try
            {
                // Both fields empty gives one combined message; otherwise the toast names the
                // single missing field.
                if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
                {
                    if (string.IsNullOrEmpty(Email) && string.IsNullOrEmpty(Password))
                    {
                        _userDialogs.Toast("Please enter the email and password.");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Email))
                        {
                            _userDialogs.Toast("Please enter the email.");
                        }
                        else if (string.IsNullOrEmpty(Password))
                        {
                            _userDialogs.Toast("Please enter the password.");
                        }
                    }

                    IsBusy = false;
                    // This return runs the finally block but exits before the logout check at the
                    // end, so a validation failure never triggers a logout.
                    return;
                }

                // Credentials are saved before authentication is attempted, so they are stored
                // even if the login then fails.
                await RememberUserCredentials();

                // A false credential check or a new-password-required redirect returns normally
                // from this call, so both count as successful here and skip the logout step.
                await AuthenticateCognitoUser();
                isLoginSuccessful = true;
            }
            catch (InvalidCollectionTypeException ex)
            {
                _userDialogs.Toast("At the moment, only retailers with 'Daily Sales' collection type is supported.");
                LogError(ex);
            }
            catch (Exception ex)
            {
                LogError(ex);
                NavigateToErrorPage(ex);
            }
            finally
            {
                IsBusy = false;
            }

            // Runs outside the try, so an exception thrown while logging out is not caught here.
            if (!isLoginSuccessful)
            {
                await LogoutIfLoggedIn();
            }
        }

        /// <summary>
        /// Passes false to ProcessLoggedUser only when the authentication manager still reports a
        /// logged-in user, undoing a partly completed login.
        /// </summary>
        private async Task LogoutIfLoggedIn()
        {
            var isLoggedIn = await _authenticationManager.IsUserLoggedIn();

            if (isLoggedIn)
            {
                await _userLoginService.ProcessLoggedUser(false);
            }
        }

        private void DisplayPassword()
        {
            IsHidePassword = !IsHidePassword;
        }

        /// <summary>
        /// Writes only when IsRemembered is set. When it is not set, values stored earlier are left
        /// as they are.
        /// </summary>
        private async Task RememberUserCredentials()
        {
            if (IsRemembered)
            {
                await SecureStorage.SetAsync("email", Email);
                await SecureStorage.SetAsync("password", Password);
            }
        }

        private async Task ForgotPassword()
        {
            var authUrl = _authenticationManager.GenerateForgotPasswordLink();

            if (string.IsNullOrEmpty(authUrl))
            {
                _userDialogs.Toast(ErrorMessageConstants.MessageGenericError);
                return;
            }

            IsBusy = true;
            try
            {
                var forgotPasswordUrl = authUrl.Replace("logout", "forgotPassword");

                await OpenWebLink(forgotPasswordUrl);
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                LogError(ex);
                NavigateToErrorPage(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Cancelling the prompt returns silently; confirming with an empty value gives a toast and
        /// sends no request.
        /// </summary>
        private async Task OpenForgotPasswordDialog()
        {
            var result =
                await _userDialogs.PromptAsync("Enter your email and we will send a message to reset your password.",
                    "Forgot your password?",
                    "Reset Password",
                    "Cancel",
                    "Email");

            if (!result.Ok)
                return;

            if (!string.IsNullOrEmpty(result.Value))
            {
                IsBusy = true;
                try
                {
                    var response =  await _authenticationManager.ForgotPassword(result.Value);
                    // Only an HTTP 200 response counts as success. It pushes the forgot-password
                    // page with the entered email and then shows the confirmation toast; any other
                    // status shows the generic error.
                    if(response.HttpStatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var param = new ForgotPasswordPageParam()
                        {
                            Email = result.Value
                        };
                        await _navigationService.PushToForgotPasswordPage(param);
                        _userDialogs.Toast($"We have successfully sent your reset password to {result.Value}.");
                    }
                    else
                    {
                        _userDialogs.Toast(ErrorMessageConstants.MessageGenericError);
                    }
                }
                catch (Exception ex)
                {
                    // Shows the raw exception message to the user as well as logging it.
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
                _userDialogs.Toast("Please enter your email.");
            }
        }

        private Task OpenWebLink(string webLink)
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                return Browser.OpenAsync(webLink, BrowserLaunchMode.SystemPreferred);
            });
        }

        /// <summary>
        /// Wraps the single exception message in the list the error page expects and makes that
        /// page the main page.
        /// </summary>
        private void NavigateToErrorPage(Exception ex)
        {
            var param = new InitErrorPageParam
            {
                ErrorMessageList = new System.Collections.Generic.List<string> { ex.Message }
            };
            _navigationService.SetInitErrorPageAsMainPage(param);
        }

        /// <summary>
        /// A false result from the manager clears IsBusy, shows the invalid-credentials alert and
        /// returns. On success the order is: process the logged user, push-notification setup,
        /// clear preferences, GraphQL subscriptions, then the menu home page.
        /// </summary>
        private async Task AuthenticateCognitoUser()
        {
            try
            {
                var isSuccessfulLogin = await _authenticationManager.AuthenticateCognitoUser(Email, Password);
                if (!isSuccessfulLogin)
                {
                    IsBusy = false;
                    await _userDialogs.AlertAsync(
                        ErrorMessageConstants.MessageInvalidCredentials,
                        ErrorMessageConstants.TitleUnauthenticated
                    );
                    return;
                }

                await _userLoginService.ProcessLoggedUser(true);
                await HandlePushNotification();
                // Preferences.Clear removes every stored preference, including the
                // IsSubscribedToMessage and IsSubscribedToChat flags. SubscribeToGraphQL therefore
                // finds both false and runs all of its subscriptions on this path.
                Preferences.Clear();
                await SubscribeToGraphQL();

                _navigationService.SetMenuHomePageAsMainPage();
            }
            catch (Exception ex)
            {
                // Matches the new-password-required case by comparing the exception message text.
                if (ex.Message == ErrorMessageConstants.MessageNewPasswordReuired)
                {
                    // The email goes to Preferences under "Username". The password goes to secure
                    // storage under "Password", which is a separate key from the "password" key
                    // used for remembered credentials. The reset page is then pushed and the
                    // method returns without throwing.
                    Preferences.Set("Username", Email);
                    await SecureStorage.SetAsync("Password", Password);
                    await _navigationService.PushToResetPasswordPage();
                }
                else
                {
                    // Rethrowing keeps the original stack trace for the catch blocks in
                    // UserSignIn.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns early when the centre GUID text is empty. Otherwise it handles emergency-alert
        /// topics first and then the centre topic.
        /// </summary>
        private async Task HandlePushNotification()
        {
            var centreGuid = _retailerInfo.RetailerInfo.CentreGuid.ToString();

            if (string.IsNullOrEmpty(centreGuid))
                return;

            await GetEmergencyAlertsData();

            // If the cached subscription ARN is blank, the && short-circuits,
            // HasActiveSubscription is never called and the device subscribes afresh.
            var storedSubscriptionArn = _monkeyCache.GetFromCache<string>("device_subscription_arn");
            var topicArn = _configuration.GetNotificationCentreTopicArn(centreGuid);
            var hasActiveSubscription = !string.IsNullOrWhiteSpace(storedSubscriptionArn) &&
                                        await _notificationsService.HasActiveSubscription(topicArn,
                                            storedSubscriptionArn);

            // Sets up the device endpoint before subscribing, so the endpoint exists when
            // SubscribeToTopic runs.
            if (!hasActiveSubscription)
            {
                await _notificationsService.SetupDeviceEndpointArn();
                await _notificationsService.SubscribeToTopic(topicArn);
            }
        }
        
        /// <summary>
        /// Walks the queried alerts and subscribes the device to the DynamicArn topic of each alert
        /// that applies. A null result means no alerts, and items with null Recipients are skipped.
        /// </summary>
        private async Task GetEmergencyAlertsData()
        {
            var emergencyAlerts = await _notificationsService.QueryEmergencyAlertsItems();
            if (emergencyAlerts is null)
            {
                return;
            }

            foreach (var item in emergencyAlerts)
            {
                if(item.Recipients is null)
                    continue;

                // An alert for every recipient in all areas is subscribed directly, with no
                // contact validation, as long as it has a DynamicArn.
                if (item.Recipients.Equals("EVERY_ONE") && item.Areas.Equals("ALL_AREAS"))
                {
                    if (string.IsNullOrEmpty(item.DynamicArn))
                    {
                        continue;
                    }

                    await _notificationsService.SetupDeviceEndpointArn();
                    await _notificationsService.SubscribeToTopic(item.DynamicArn);
                    continue;
                }

                // Custom areas are comma-joined, e.g. ["A1","B2"] gives "A1,B2". A null list gives
                // an empty string.
                var customAreas = item.CustomAreas != null ? string.Join(",", item.CustomAreas) : string.Empty;
                var param = new ContactAssociationParam()
                {
                    CentreGUID = _retailerInfo.RetailerInfo?.CentreGuid.ToString(),
                    ContactEmail = _userInfoManager.UserInfo?.Email.ToString(),
                    AreaIDs = item.Areas.Equals("ALL_AREAS") ? "" : customAreas,
                    IsManager = !string.IsNullOrEmpty(item.Recipients) ? item.Recipients.Equals("MANAGERS_ONLY").ToString().ToLower() : string.Empty,
                };

                // The service decides whether this contact belongs to the alert's audience.
                var response = await _salesApiClientService.ValidateContactAssociation(param);

                // Compares the response case-insensitively with "true" and also needs a DynamicArn
                // before subscribing.
                if(response.ToLower().Equals("true") && !string.IsNullOrEmpty(item.DynamicArn))
                {
                    await _notificationsService.SetupDeviceEndpointArn();
                    await _notificationsService.SubscribeToTopic(item.DynamicArn);
                }
            }
        }

        /// <summary>
        /// Each group runs only while its preference flag is false, then sets the flag. The helpers
        /// handle their own exceptions, so the flag is set once the calls return, whether or not
        /// each subscription succeeded.
        /// </summary>
        private async Task SubscribeToGraphQL()
        {
            if (!Preferences.Get("IsSubscribedToMessage", false))
            {
                await SubscribeToSendMessage();
                Preferences.Set("IsSubscribedToMessage", true);
            }

            if (!Preferences.Get("IsSubscribedToChat", false))
            {
                // The four chat subscriptions run in sequence and share the single
                // IsSubscribedToChat flag.
                await SubscribeToAddUserToChat();
                await SubscribeToDeleteUserFromChat();
                await SubscribeToChatEdited();
                await SubscribeToChatDeleted();
                Preferences.Set("IsSubscribedToChat", true);
            }
        }
        /// <summary>
        /// Both catch blocks log through _errorLogger and show the error page. Nothing is rethrown,
        /// so SubscribeToGraphQL continues with the next subscription.
        /// </summary>
        private async Task SubscribeToSendMessage()
        {
            try
            {
                await _graphQLManager.SubscribeToSendMessage();
            }
            catch (UnAuthorizedException ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);

            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }

        /// <summary>
        /// Same handling as SubscribeToSendMessage: failures are logged and shown on the error
        /// page, and nothing is rethrown.
        /// </summary>
        private async Task SubscribeToAddUserToChat()
        {
            try
            {
                await _graphQLManager.SubscribeToAddUserToChat();
            }
            catch (UnAuthorizedException ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);

            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }
        /// <summary>
        /// Same handling pattern; a failure here does not stop the remaining chat subscriptions.
        /// </summary>
        private async Task SubscribeToDeleteUserFromChat()
        {
            try
            {
                await _graphQLManager.SubscribeToDeleteUserFromChat();
            }
            catch (UnAuthorizedException ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);

            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }
        /// <summary>
        /// Same handling pattern for the chat-edited subscription.
        /// </summary>
        private async Task SubscribeToChatEdited()
        {
            try
            {
                await _graphQLManager.SubscribeToChatEdited();
            }
            catch (UnAuthorizedException ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);

            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }
        /// <summary>
        /// Last chat subscription; after it returns, IsSubscribedToChat is set even if one of the
        /// four failed.
        /// </summary>
        private async Task SubscribeToChatDeleted()
        {
            try
            {
                await _graphQLManager.SubscribeToChatDeleted();
            }
            catch (UnAuthorizedException ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);

            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }
    }
}

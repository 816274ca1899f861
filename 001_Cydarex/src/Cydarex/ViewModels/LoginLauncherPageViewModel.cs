/*
 * Runs the launch page before sign-in and the sign-in sequence behind it. Three state helpers set
 * EnableSignIn and IsBusy together, for the not signed in, signing in and signed in states.
 * ShowAuthentication logs out and shows the hosted login, processes the user, sets up push
 * subscriptions for the centre topic and for emergency alerts, clears Preferences, subscribes to
 * GraphQL events, and then makes the menu home page the main page. If any step throws, the catch
 * resets the page to not signed in, logs the error, and replaces the main page with the init error
 * page. The GraphQL helpers catch their own exceptions, so their failures never reach that outer
 * catch.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System;
using Cydarex.Services;
using System.Security.Authentication;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Managers;
using Cydarex.Webservice;
using Cydarex.Models.Parameters;
using Cydarex.Exceptions;
using Xamarin.Essentials;
using Cydarex.Models.Entities;
using Cydarex.Constants;
using System.Collections.Generic;
using Cydarex.Models.ItemModels;
using System.Linq;

namespace Cydarex.ViewModels
{
    public class LoginLauncherPageViewModel : PageViewModelBase
    {
        #region Private Fields
        private readonly IAuthenticationManager _authenticationManager;
        private readonly INavigationService _navigationService;
        private readonly IEnvironmentConfiguration _configuration;
        private readonly IMonkeyCacheWrapper _monkeyCache;
        private readonly IRetailerInfoManager _retailerInfo;
        private readonly IUserLoginService _userLoginService;
        private readonly ISalesApiClientService _salesApiClientService;
        private readonly INotificationsService _notificationsService;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IUserInfoManager _userInfoManager;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Starts as true, so the sign-in button is enabled even before Initialize runs.
        /// </summary>
        private bool _enableSignIn = true;
        #endregion
        #region Constructor
        public LoginLauncherPageViewModel(IOrientationHandler orientationHandler,
                                         IEnvironmentConfiguration configuration,
                                         IMonkeyCacheWrapper monkeyCache,
                                         IRetailerInfoManager retailerInfo,
                                         IUserLoginService userLoginService,
                                         ISalesApiClientService salesApiClientService,
                                         INotificationsService notificationsService,
                                         INavigationService navigationService,
                                         IGraphQLManager graphQLManager,
                                         IUserInfoManager userInfoManager,
                                         IAuthenticationManager authenticationManager,
                                         IErrorLogger errorLogger
                                         ) : base(navigationService, orientationHandler)
        {
            _configuration = configuration;
            _monkeyCache = monkeyCache;
            _retailerInfo = retailerInfo;
            _userLoginService = userLoginService;
            _salesApiClientService = salesApiClientService;
            _notificationsService = notificationsService;
            _navigationService = navigationService;
            _graphQLManager = graphQLManager;
            _userInfoManager = userInfoManager;
            _authenticationManager = authenticationManager;
            _errorLogger = errorLogger;
            RotatePortait();
            // This command only pushes the login page; it does not run ShowAuthentication.
            AuthenticateCommand = new Command(async () => await NavigateToLogin());
        }
        #endregion

        #region Public Properties
        public bool EnableSignIn { get => _enableSignIn; set => SetProperty(ref _enableSignIn, value); }
        public ICommand AuthenticateCommand { get; set; }
        #endregion

        #region Public Methods
        public override Task Initialize()
        {
            base.Initialize();
            // Re-enables sign-in and clears busy each time the page initializes, including any
            // state left over from an earlier attempt.
            SetNotSignedInState();
            return Task.CompletedTask;
        }
        #endregion

        #region Private Methods
        private void SetNotSignedInState()
        {
            EnableSignIn = true;
            IsBusy = false;
        }

        private void SetSignedInState()
        {
            EnableSignIn = false;
            IsBusy = false;
        }

        private void SetSigningInState()
        {
            IsBusy = true;
            EnableSignIn = false;
        }
        private async Task HandlePushNotification()
        {

            // When the centre id string is empty, the method returns early, so neither the
            // emergency alert subscriptions nor the centre topic subscription are set up.
            string centreGuid = this._retailerInfo.RetailerInfo.CentreGuid.ToString();
            if (string.IsNullOrEmpty(centreGuid)) return;

            // Query for emergency alerts
            await GetEmergencyAlertsData();

            // Get the stored subscription ARN
            // If it doesn't exist, or the user doesn't have an active subscription, subscribe to the centre topic
            string storedSubscriptionArn = this._monkeyCache.GetFromCache<string>("device_subscription_arn");
            string topicArn = this._configuration.GetNotificationCentreTopicArn(centreGuid);
            // A blank stored ARN counts as having no subscription, with no service call. Otherwise
            // the notifications service decides whether that ARN is still active on the centre
            // topic.
            bool hasActiveSubscription = string.IsNullOrWhiteSpace(storedSubscriptionArn) ? false : await this._notificationsService.HasActiveSubscription(topicArn, storedSubscriptionArn);
            if (!hasActiveSubscription)
            {
                // The device endpoint is set up before every topic subscription, here and in the
                // alert handling below.
                await this._notificationsService.SetupDeviceEndpointArn();
                await this._notificationsService.SubscribeToTopic(topicArn);
            }
        }

        private async Task GetEmergencyAlertsData()
        {
            List<EmergencyAlertsItemModel> emergencyAlerts = await _notificationsService.QueryEmergencyAlertsItems();

            // A null alert list is skipped, and so is any alert whose Recipients is null.
            if(emergencyAlerts != null)
            {
                foreach (var emergencyAlert in emergencyAlerts)
                {
                    if (emergencyAlert.Recipients != null)
                    {
                        // The EVERY_ONE and ALL_AREAS pair subscribes straight away, without
                        // checking the contact association. Every other pair goes through the
                        // sales API check below.
                        if (emergencyAlert.Recipients.Equals("EVERY_ONE") && emergencyAlert.Areas.Equals("ALL_AREAS"))
                        {
                            // all stores + all areas
                            if (!string.IsNullOrEmpty(emergencyAlert.DynamicArn))
                            {
                                await _notificationsService.SetupDeviceEndpointArn();
                                await _notificationsService.SubscribeToTopic(emergencyAlert.DynamicArn);
                            }
                        }
                        else
                        {
                            // get comma separated list of custom areas
                            string customAreaIDs = emergencyAlert.CustomAreas != null ? string.Join(",", emergencyAlert.CustomAreas) : string.Empty;

                            // validate contact association
                            ContactAssociationParam param = new ContactAssociationParam
                            {
                                CentreGUID = _retailerInfo.RetailerInfo?.CentreGuid.ToString(),
                                ContactEmail = _userInfoManager.UserInfo?.Email.ToString(),
                                AreaIDs = emergencyAlert.Areas.Equals("ALL_AREAS") ? "" : customAreaIDs,
                                IsManager = !string.IsNullOrEmpty(emergencyAlert.Recipients) ? emergencyAlert.Recipients.Equals("MANAGERS_ONLY").ToString().ToLower() : string.Empty
                            };

                            string isContactValid = await _salesApiClientService.ValidateContactAssociation(param);


                            // The service answer is compared after lowercasing, so "True" also
                            // passes. An alert without a DynamicArn is never subscribed.
                            if (isContactValid.ToLower().Equals("true") && !string.IsNullOrEmpty(emergencyAlert.DynamicArn))
                            {
                                await _notificationsService.SetupDeviceEndpointArn();
                                await _notificationsService.SubscribeToTopic(emergencyAlert.DynamicArn);
                            }
                        }
                    }
                }
            }
        }

        private async Task ShowAuthentication()
        {
            try
            {
                IsBusy = true;
                // Disables the sign-in button for the whole attempt, so a second tap cannot start
                // a parallel login.
                SetSigningInState();

                // SSO logout to ensure user is redirected to enter their credentials

                // invoke the hosted page to show login interface. wait till returns a token.
                bool isSuccessfulLogin = await _authenticationManager.LogoutAndShowAuthenticationPage();
                // A false result means the hosted login ended without a token. The page goes back
                // to the not signed in state and returns before any user processing.
                if (!isSuccessfulLogin)
                {
                    // This is a scenario where the user initiated the page but ended up
                    // pressing the cancel button instead of proceeding with the logging in.
                    // Therefore, we set the button back to 'Tap to Sign In' for the time being
                    // and also allow the user to click again to retry.
                    IsBusy = false;
                    SetNotSignedInState();
                    return;
                }

                // The user is processed before the page switches to the signed-in state. Any
                // exception jumps to the catch, which resets to not signed in and shows the error
                // page.
                await _userLoginService.ProcessLoggedUser(true);
                SetSignedInState();
                // An exception during push setup still goes to the catch, even though the login
                // itself has already succeeded.
                await HandlePushNotification();

                //clear the list of created identifiers after user signs in.
                Preferences.Clear();

                // Preferences were cleared just before this call, so both IsSubscribedTo flags
                // read false and every sign-in reruns all the GraphQL subscriptions.
                await SubscribeToGraphQL();

                // Replaces the main page instead of pushing a page, so the launcher is not on the
                // navigation stack behind the menu.
                _navigationService.SetMenuHomePageAsMainPage();
                IsBusy = false;
            }
            catch (Exception ex)
            {
                SetNotSignedInState();
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
            finally
            {
                // Runs on every exit, including the cancelled-login return, so IsBusy always ends
                // false.
                IsBusy = false;
            }
        }

        private async Task NavigateToLogin()
        {
            await _navigationService.PushToLoginPage();
        }

        private async Task SubscribeToGraphQL()
        {
            #region subscribe to messages
            // The flag is set only after the call returns. Within one sign-in, each group
            // therefore runs at most once.
            if (!Preferences.Get("IsSubscribedToMessage", false))
            {
                await SubscribeToSendMessage();
                Preferences.Set("IsSubscribedToMessage", true);
            }
            #endregion
            #region subscribe to chat
            if (!Preferences.Get("IsSubscribedToChat", false))
            {
                // The four chat subscriptions run one after another under a single flag. One of
                // them failing does not stop the rest, because each helper catches its own
                // exceptions.
                await SubscribeToAddUserToChat();
                await SubscribeToDeleteUserFromChat();
                await SubscribeToChatEdited();
                await SubscribeToChatDeleted();
                Preferences.Set("IsSubscribedToChat", true);
            }
            #endregion
        }
        private async Task SubscribeToSendMessage()
        {
            try
            {
                await this._graphQLManager.SubscribeToSendMessage();
            }
            catch (UnAuthorizedException)
            {
                SetNotSignedInState();
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }
        private async Task SubscribeToAddUserToChat()
        {
            try
            {
                await this._graphQLManager.SubscribeToAddUserToChat();
            }
            catch (UnAuthorizedException)
            {
                SetNotSignedInState();
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }
        private async Task SubscribeToDeleteUserFromChat()
        {
            try
            {
                await this._graphQLManager.SubscribeToDeleteUserFromChat();
            }
            catch (UnAuthorizedException)
            {
                SetNotSignedInState();
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }
        private async Task SubscribeToChatEdited()
        {
            try
            {
                await this._graphQLManager.SubscribeToChatEdited();
            }
            catch (UnAuthorizedException)
            {
                SetNotSignedInState();
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }
        private async Task SubscribeToChatDeleted()
        {
            try
            {
                await this._graphQLManager.SubscribeToChatDeleted();
            }
            catch (UnAuthorizedException)
            {
                SetNotSignedInState();
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                NavigateToErrorPage(ex);
            }
        }

        /// <summary>
        /// Passes only the exception message, as a one-item list. InitErrorPageViewModel then hands
        /// that list to AddToErrorMessageList.
        /// </summary>
        private void NavigateToErrorPage(Exception ex)
        {

            InitErrorPageParam initErrorPageParam = new InitErrorPageParam()
            {
                ErrorMessageList = new List<string>() { ex.Message },
            };
            // The error page becomes the main page, so the user cannot navigate back from it to
            // this page.
            _navigationService.SetInitErrorPageAsMainPage(initErrorPageParam);

        }
        #endregion

    }
}

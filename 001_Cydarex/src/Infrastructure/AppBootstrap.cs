/*
 * Chooses the app's first page at start-up and loads the screen-size resources. The constructor
 * clears the subscription flags, so `SubscribeToGraphQL` subscribes again in each new process.
 * `Init` first sets up local notifications. It then checks, in order, for a stored invite link,
 * for a signed-in user, and finally the retailer's collection type; the first check that applies
 * picks the main page. Failures end on the login launcher or on the init error page rather than
 * leaving `Init` without a main page. `Resume` and `Sleep` do no work.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Assets.Styles;
using Cydarex.Assets.Styles.SizeDefinitions;
using Cydarex.Enums;
using Cydarex.Exceptions;
using Cydarex.Managers;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cydarex.Infrastructure
{
    /// <summary>
    /// Bootstrapper for app lifecycle: restores the signed-in user or chooses the launch page
    /// </summary>
    public class AppBootstrap : IAppBootstrap
    {
        private readonly INavigationService _navigationService;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IGraphQLManager _graphQLManager;
        private readonly ILocalNotificationService _localNotificationService;
        private readonly IErrorLogger _errorLogger;

        public AppBootstrap(INavigationService navigationService,
                            IAuthenticationManager authenticationManager,
                            IUserLoginService userLoginService,
                            IGraphQLManager graphQLManager,
                            ILocalNotificationService localNotificationService,
                            IErrorLogger errorLogger)
        {
            _navigationService = navigationService;
            _authenticationManager = authenticationManager;
            _userLoginService = userLoginService;
            _graphQLManager = graphQLManager;
            _localNotificationService = localNotificationService;
            _errorLogger = errorLogger;

            // the subscriptions of an earlier process ended with it: its flags must not hold this one back
            Preferences.Remove("IsSubscribedToMessage");
            Preferences.Remove("IsSubscribedToChat");
        }

        public async Task Init()
        {
            try
            {
                _localNotificationService.Initialize();

                // an invite deep link opens the new password page
                if (Preferences.ContainsKey("Applink"))
                {
                    // Returning here skips the sign-in check and the GraphQL subscriptions, so the
                    // reset password page opens even when a user is still signed in.
                    _navigationService.SetResetPasswordPageAsMainPage();
                    return;
                }

                if (!await _authenticationManager.IsUserLoggedIn())
                {
                    // Without a signed-in user, no user processing or subscription runs.
                    _navigationService.SetLoginLauncherPageAsMainPage();
                    return;
                }

                // This runs before the subscriptions and the page choice; the switch below reads
                // `App.RetailerInfo`.
                await _userLoginService.ProcessLoggedUser(true);
                await SubscribeToGraphQL();

                // `WeeklyInput` opens the weekly menu and `MonthlyInput` the turnover menu. Any
                // other value falls to the menu home page.
                switch (App.RetailerInfo.CollectionType)
                {
                    case SaleCollectionType.WeeklyInput:
                        _navigationService.SetPerformMenuPageAsMainPage();
                        break;
                    case SaleCollectionType.MonthlyInput:
                        _navigationService.SetTurnoverMenuPageAsMainPage();
                        break;
                    default:
                        _navigationService.SetMenuHomePageAsMainPage();
                        break;
                }
            }
            catch (UnAuthorizedException)
            {
                // Reached when any step of the try block throws `UnAuthorizedException`, including
                // user processing or a subscription. If this call throws in turn, the exception
                // leaves `Init`, because the catch below does not handle exceptions thrown from a
                // sibling catch.
                await _userLoginService.ProcessLoggedUser(false);
                _navigationService.SetLoginLauncherPageAsMainPage();
            }
            catch (Exception ex)
            {
                // Every other failure is logged, and the error page gets a one-item list holding
                // only the exception's message.
                _errorLogger.Log(ex);
                _navigationService.SetInitErrorPageAsMainPage(new InitErrorPageParam
                {
                    ErrorMessageList = new List<string> { ex.Message }
                });
            }
        }

        /// <summary>
        /// Each group is marked done only after all of its awaits succeed. If one subscription in
        /// the chat group throws, the flag stays false, and a later call repeats the whole group,
        /// including the subscriptions that already succeeded.
        /// </summary>
        private async Task SubscribeToGraphQL()
        {
            if (!Preferences.Get("IsSubscribedToMessage", false))
            {
                await _graphQLManager.SubscribeToSendMessage();
                Preferences.Set("IsSubscribedToMessage", true);
            }

            if (!Preferences.Get("IsSubscribedToChat", false))
            {
                await _graphQLManager.SubscribeToAddUserToChat();
                await _graphQLManager.SubscribeToDeleteUserFromChat();
                await _graphQLManager.SubscribeToChatEdited();
                await _graphQLManager.SubscribeToChatDeleted();
                Preferences.Set("IsSubscribedToChat", true);
            }
        }

        public Task Resume() => Task.CompletedTask;

        public Task Sleep() => Task.CompletedTask;

        public void LoadResponsiveResourceDictionaries(Application application)
        {
            ResourceDictionary sizeDefinitions;
            // Any screen size outside the three named ones gets the extra-large definitions.
            switch (HelperMethodsUtil.GetDeviceScreenSize())
            {
                case ScreenSize.Small:
                    sizeDefinitions = new SmallSizeDefinitions();
                    break;
                case ScreenSize.Medium:
                    sizeDefinitions = new MediumSizeDefinitions();
                    break;
                case ScreenSize.Large:
                    sizeDefinitions = new LargeSizeDefinitions();
                    break;
                default:
                    sizeDefinitions = new ExtraLargeSizeDefinitions();
                    break;
            }

            // The size dictionary is merged first, then `Global`, then `ControlTemplates`.
            application.Resources.MergedDictionaries.Add(sizeDefinitions);
            application.Resources.MergedDictionaries.Add(new Global());
            application.Resources.MergedDictionaries.Add(new ControlTemplates());
        }
    }
}

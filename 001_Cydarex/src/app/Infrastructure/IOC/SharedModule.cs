/*
 * Registers the app's dependencies with Ninject. Load picks an environment configuration first,
 * because the sales API client bound in RegisterLibraries needs its base URL. It then binds
 * services, managers, web services and the page and popup types, and last binds Application to
 * App. Most bindings are singletons, so each of those interfaces resolves to one shared instance
 * for the container's lifetime. Pages and view models take the scope listed in
 * PageFactory.PageBindingsMap, popups are transient, and IConfiguration and IHttpClientFactory are
 * taken from a separate Microsoft DI container.
 */
using System.Net.Http;
using Amazon.Extensions.CognitoAuthentication;
using Sales.Api.Client._generated;
using Sales.Api.Client.Auth.Implementations;
using Sales.Api.Client.Auth.Interface;
using Cydarex.Enums;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Infrastructure.EntryDefinitions.Extensions;
using Cydarex.Managers;
using Cydarex.Services;
using Cydarex.Utitlities;
using Cydarex.Webservice;
using Cydarex.Webservices;
using Microsoft.Extensions.Configuration;
using Acr.UserDialogs;
using MonkeyCache;
using Ninject.Modules;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;
using Polly;
using Polly.Retry;
using Cydarex.Views.Pages;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Cydarex.Views.Pages.PopupPages;

namespace Cydarex.Infrastructure.IOC
{
    public class SharedModule : NinjectModule
    {
        /// <summary>
        /// The single HttpClient used by the sales API client. The field is static, so a second
        /// Load replaces it, and the binding lambda reads whichever instance the field holds when
        /// ISalesAPIClient is first resolved.
        /// </summary>
        private static HttpClient _client;
        
        public override void Load()
        {
            // This must run before RegisterLibraries, which captures the config to build the sales
            // API client.
            IEnvironmentConfiguration config = RegisterEnvironmentConfiguration();

            RegisterLibraries(config);
            RegisterServices();
            RegisterManagers();
            RegisterWebservices();
            RegisterUI();

            // Binds the Xamarin.Forms Application base type to App as a singleton, so every
            // request for Application returns the same App.
            Bind<Application>().To<App>().InSingletonScope();
        }

        private void RegisterUI()
        {
            // Each map item binds its page and its view model with the same scope. Any scope other
            // than Transient gives singletons, so that page and its view model are created once
            // and then reused.
            foreach (PageBindingsInstanceTypeMapItem pageMap in PageFactory.PageBindingsMap)
            {
                if (pageMap.InstanceScope == InstanceScope.Transient)
                {
                    Bind(pageMap.PageType).ToSelf().InTransientScope();
                    Bind(pageMap.ViewModelType).ToSelf().InTransientScope();
                }
                else
                {
                    Bind(pageMap.PageType).ToSelf().InSingletonScope();
                    Bind(pageMap.ViewModelType).ToSelf().InSingletonScope();
                }
            }
            
            // popup 
            Bind(typeof(PopupDialog)).ToSelf().InTransientScope();
            Bind(typeof(InfoPopupDialog)).ToSelf().InTransientScope();
            Bind(typeof(InfoPopupPage)).ToSelf().InTransientScope();
            Bind(typeof(ImageDialog)).ToSelf().InTransientScope();
        }

        private void RegisterServices()
        {
            // These two come from the Microsoft DI container: the lambda runs on first resolution,
            // and singleton scope keeps its result after that.
            Bind<IConfiguration>().ToMethod(ctx => MicrosoftDIService.GetService<IConfiguration>()).InSingletonScope();
            Bind<IHttpClientFactory>().ToMethod(ctx => MicrosoftDIService.GetService<IHttpClientFactory>()).InSingletonScope();

            Bind<ITokenStorageService>().To<TokenStorageService>().InSingletonScope();            
            Bind<IMonkeyCacheWrapper>().To<MonkeyCacheWrapper>().InSingletonScope();
            // Wraps the Acr.UserDialogs static instance so consumers can receive IUserDialogs by
            // injection; the container never constructs it.
            Bind<IUserDialogs>().ToMethod(ctx => UserDialogs.Instance).InSingletonScope();
            Bind<IPageFactory>().To<PageFactory>().InSingletonScope();
            Bind<IAppBootstrap>().To<AppBootstrap>().InSingletonScope();
            Bind<INavigationService>().To<NavigationService>().InSingletonScope();
            Bind<INinjectService>().To<NinjectService>().InSingletonScope();
            Bind<IDataValidator>().To<DataValidator>().InSingletonScope();
            Bind<IWebAuthenticator>().To<WebAuthenticatorImplementation>().InSingletonScope();
            Bind<ISecuredCache>().To<SecuredCache>().InSingletonScope();
            Bind<IErrorLogger>().To<ErrorLogger>().InSingletonScope();
            Bind<IPollyService>().To<PollyService>().InSingletonScope();
            Bind<IAmazonSNSService>().To<AmazonSNSService>().InSingletonScope();
            Bind<INotificationsService>().To<NotificationsService>().InSingletonScope();                        
            Bind<INetworkService>().To<NetworkService>().InSingletonScope();
            Bind<IUserLoginService>().To<UserLoginService>().InSingletonScope();
            Bind<IMessagingHub>().To<MessagingHub>().InSingletonScope();
            Bind<IEmailService>().To<EmailService>().InSingletonScope();
            Bind<IPhoneDialerService>().To<PhoneDialerService>().InSingletonScope();
            Bind<IImageCaptureService>().To<ImageCaptureService>().InSingletonScope();
            Bind<IFileHandler>().To<FileHandler>().InSingletonScope();
            Bind<IClaimsService>().To<ClaimsService>().InSingletonScope();
            Bind<IAppCenterAnalyticsService>().To<AppCenterAnalyticsService>().InSingletonScope();
        }

        private void RegisterManagers()
        {
            // All the managers are singletons, so any data they hold in fields is shared by every
            // page and service that injects them.
            Bind<IRetailerInfoManager>().To<RetailerInfoManager>().InSingletonScope();
            Bind<IDailyEntriesManager>().To<DailyEntriesManager>().InSingletonScope();
            Bind<ITurnoverEntriesManager>().To<TurnoverEntriesManager>().InSingletonScope();
            Bind<IAuthenticationManager>().To<AuthenticationManager>().InSingletonScope();
            Bind<IUserInfoManager>().To<UserInfoManager>().InSingletonScope();
            Bind<IWeeklyEntriesManager>().To<WeeklyEntriesManager>().InSingletonScope();
            Bind<IGraphQLManager>().To<GraphQLManager>().InSingletonScope();
            Bind<IAnnouncementsDataManager>().To<AnnouncementsDataManager>().InSingletonScope();
            Bind<IFootfallDataManager>().To<FootfallDataManager>().InSingletonScope();
            Bind<IChatDataManager>().To<ChatDataManager>().InSingletonScope();
            Bind<IMessageDataManager>().To<MessageDataManager>().InSingletonScope();
            Bind<IStaffCardMediaManager>().To<StaffCardMediaManager>().InSingletonScope();
        }

        private void RegisterWebservices()
        {            
            // The web service clients are singletons too, each created once on first resolution.
            Bind<IIdentityService>().To<IdentityService>().InSingletonScope();
            Bind<ITokenVerifier>().To<TokenVerifier>().InSingletonScope();
            Bind<ISalesDataApiWebservice>().To<SalesDataApiWebservice>().InSingletonScope();
            Bind<IGraphQLClientService>().To<GraphQLClientService>().InSingletonScope();
            Bind<IMediaApiWebservice>().To<MediaApiWebservice>().InSingletonScope();
            Bind<ISalesApiClientService>().To<SalesApiClientService>().InSingletonScope();
        }

        private void RegisterLibraries(IEnvironmentConfiguration config)
        {
            // Caps open connections per server at 10 for the shared client; further requests to
            // the same host wait until a connection is free.
            HttpClientHandler handler = new HttpClientHandler {MaxConnectionsPerServer = 10};

            _client = new HttpClient(handler);
            // Both bindings capture this one signer instance, so ISalesApiRequestSigner and the
            // SalesApiClient share the same object.
            AWSCognitoSigner signer = new AWSCognitoSigner();
            Bind<ISalesApiRequestSigner>().ToMethod(ctx => signer).InSingletonScope();
            Bind<ISalesAPIClient>().ToMethod(ctx =>
                new SalesApiClient(signer, config.SalesApiBaseUrl, _client)).InSingletonScope();
        }
        
        private IEnvironmentConfiguration RegisterEnvironmentConfiguration()
        {
            IEnvironmentConfiguration config;

            // Uses LocalConfiguration when the environment variable named by
            // LocalConfiguration.ServerUrlSetting holds any non-empty value, and
            // ProductionConfiguration when it is unset or empty.
            config = string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(LocalConfiguration.ServerUrlSetting)) ? new ProductionConfiguration() : new LocalConfiguration();

            // The same instance is returned and passed to RegisterLibraries, so injected consumers
            // and the sales client see one configuration.
            Bind<IEnvironmentConfiguration>().ToMethod(ctx => config).InSingletonScope();

            return config;
        }
    }
}

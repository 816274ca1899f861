/*
 * Hosts the Xamarin.Forms application. Its injecting constructor stores the container, navigation,
 * page factory, bootstrap and error logger. The lifecycle overrides hand start, sleep and resume
 * to the bootstrap. Static helpers reach the resources, the container and the current main page
 * without an instance, so they need the app to be constructed and started first.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Cydarex.Services;
using Cydarex.Constants;
using Cydarex.Models.Entities;
using Cydarex.Infrastructure;
using Cydarex.ViewModels;
using Cydarex.Infrastructure.IOC;

[assembly: ResolutionGroupName("Cydarex")]
[assembly: InternalsVisibleTo("UiTests")]

namespace Cydarex {
	public partial class App : Application {
		#region Properties
		readonly IAppBootstrap _appBootstrap;

		readonly IPageFactory _pageFactory;

		static INinjectService _ninjectService;

		readonly INavigationService _navigationService;

		readonly IErrorLogger _errorLogger;

		#endregion
		#region Init

		public App(INinjectService ninjectService, INavigationService navigationService
			, IPageFactory pageFactory, IAppBootstrap appBootstrap, IErrorLogger errorLogger) : this() {
			_pageFactory = pageFactory;
			_appBootstrap = appBootstrap;
			_navigationService = navigationService;
			// The field is static, so GetService resolves through the container passed to the most
			// recently injected App.
			_ninjectService = ninjectService;
			_errorLogger = errorLogger;
		}

		public App() {
			InitializeComponent();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// In the case of hardware back button trigger, trigger OnNavigatingBack as well
		/// </summary>
		static async public void RaiseBackButtonEvent() {
			// Only the top page of the main page's navigation stack is checked; an empty stack
			// gives null and nothing is raised.
			var page = App.CurrentMainPage.Navigation.NavigationStack.LastOrDefault();
			if(page?.BindingContext != null && page?.BindingContext is PageViewModelBase vmBase) {
				await vmBase.OnNavigatingBack();
			}
		}

		#endregion

		public static RetailerEntity RetailerInfo { get; set; }

		public static T GetResource<T>(string resourceKey) {

			// Any failure, such as a missing key or a value of another type, is rethrown with a
			// message naming the key.
			try {
				T resource = (T)Application.Current.Resources[resourceKey];
				return resource;
			} catch(Exception) {
				var errorMessage = string.Format(ErrorMessageConstants.MessageResourceAccessFailedFormat, resourceKey);

				throw new Exception(errorMessage);
			}
		}

		public static T GetService<T>() => _ninjectService.Get<T>();

		public async Task ShowInfoPopup(string info) {
			await _navigationService.PushToInfoPopup(info);
		}

		/// <summary>
		/// Update check before a page loads its data (awaited by DailyMissingSalesPage.OnAppearing): the app has no
		/// store or version service to ask, so there is never an update to prompt for
		/// </summary>
		public static Task CheckUpdatePrompt() => Task.CompletedTask;

		#region Pages

		public static Page CurrentMainPage => Application.Current.MainPage;

		public static void SetMainPage(Page mainPage) {
			Application.Current.MainPage = mainPage;
		}

		#endregion

		#region App Lifecycle Handlers

		protected override void OnStart() {
			// Logging is set up first so later start-up steps can report errors, and the
			// responsive dictionaries are loaded before the temporary page that may use them.
			_errorLogger.SetUp();
			_appBootstrap.LoadResponsiveResourceDictionaries(this);
			MainPage = _pageFactory.GetInitialTempPage();
			// Init is handed to the main thread only after the temporary page has been set as the
			// main page.
			Device.BeginInvokeOnMainThread(() => {
				_appBootstrap.Init();
			});
		}

		protected override async void OnSleep() => await _appBootstrap.Sleep();

		protected override async void OnResume() => await _appBootstrap.Resume();

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);

            // Only a non-empty link is stored, and it overwrites any earlier value under the
            // Applink preference key.
            if (!string.IsNullOrEmpty(uri.ToString()))
            {
                Preferences.Set("Applink", uri.ToString());
            }
        }

        #endregion
    }
}

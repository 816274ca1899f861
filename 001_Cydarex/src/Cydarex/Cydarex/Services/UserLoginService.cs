/*
 * Moves the app between its signed-in and signed-out states. It requires a network connection for
 * both. On login it loads Cognito user info, then retailer info, switches the logo styles to match
 * the retailer, and publishes the retailer to App. On logout it deletes the saved profile photos,
 * clears the user and retailer managers and the authentication session, wipes Preferences,
 * unsubscribes from notifications and removes the two cached device ARNs. Each injected service is
 * stored once in the constructor and used only from these paths.
 */
using System;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Managers;
using Cydarex.Utitlities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cydarex.Services
{
	public class UserLoginService : IUserLoginService
	{
		private readonly IFileHandler _fileHandler;
		private readonly IMonkeyCacheWrapper _monkeyCache;
		private readonly INotificationsService _notificationsService;
		private readonly IAuthenticationManager _authenticationManager;
		private readonly INetworkService _networkService;
		private readonly IUserInfoManager _userInfoManager;
		private readonly IRetailerInfoManager _retailerInfoManager;
		public UserLoginService(IFileHandler fileHandler,
								IMonkeyCacheWrapper monkeyCache,
								INetworkService networkService,
								INotificationsService notificationsService,
								IAuthenticationManager authenticationManager,
								IUserInfoManager userInfoManager,
								IRetailerInfoManager retailerInfoManager)
		{
			_fileHandler = fileHandler;
			_monkeyCache = monkeyCache;
			_networkService = networkService;
			_notificationsService = notificationsService;
			_authenticationManager = authenticationManager;
			_userInfoManager = userInfoManager;
			_retailerInfoManager = retailerInfoManager;
		}

		/// <summary>
		/// The caller passes the target state. True loads the session data and false tears it down,
		/// and neither branch checks what state the app is in now.
		/// </summary>
		public async Task ProcessLoggedUser(bool isLoggedIn)
		{
			// This check comes before either branch, so logging out offline throws too and nothing
			// is cleared.
			if (!_networkService.IsNetworkAvailable)
			{
				throw new Exception(ErrorMessageConstants.MessageNoInternetConnectivity);
			}

			if (isLoggedIn)
			{
				// Order matters: SelectDynamicLogoStyle and the App assignment both read
				// _retailerInfoManager.RetailerInfo, so they must come after SetRetailerInfo has
				// finished.
				await _userInfoManager.SetCognitoUserInfo();
				await _retailerInfoManager.SetRetailerInfo();
				SelectDynamicLogoStyle();

				// App.RetailerInfo gets the manager's current object here and is set to null on
				// logout, so both places are reset together.
				App.RetailerInfo = _retailerInfoManager.RetailerInfo;
			}
			else
			{
				// The profile photos are removed first, while the helper can still build their
				// paths, and before the session state goes.
				DeleteLocallySavedProfileImages();

				_userInfoManager.ClearUserInfo();
				_retailerInfoManager.ClearRetailerInfo();
				_authenticationManager.LogoutOnly();

				App.RetailerInfo = null;

				// Preferences.Clear removes every Xamarin.Essentials preference the app stored,
				// not only login ones.
				Preferences.Clear();
				// The unsubscribe runs before the endpoint and subscription ARNs are dropped from
				// the cache.
				await _notificationsService.UnsubscribeFromTopic();
				_monkeyCache.RemoveFromCache("device_endpoint_arn");
				_monkeyCache.RemoveFromCache("device_subscription_arn");
			}
		}

		/// <summary>
		/// Builds the full path for the plain and the verified profile photo through
		/// HelperMethodsUtil and asks the file handler to delete each.
		/// </summary>
		private void DeleteLocallySavedProfileImages()
		{
			var profilePath = HelperMethodsUtil.GetFilenameWithPath("sb360_profile_photo.jpg");
			_fileHandler.DeleteFile(profilePath);

			var verifiedProfilePath = HelperMethodsUtil.GetFilenameWithPath("sb360_profile_photo_verified.jpg");
			_fileHandler.DeleteFile(verifiedProfilePath);
		}

		/// <summary>
		/// Writes the chosen style into the shared resource keys, so views that reference
		/// "HomeImageStyle" and "LogoImageStyle" as dynamic resources pick up the change. It
		/// expects RetailerInfo to be loaded. IsCentreCMK selects the NORTEDOR styles; otherwise
		/// the default styles are used.
		/// </summary>
		void SelectDynamicLogoStyle()
		{
			Application.Current.Resources["HomeImageStyle"] = _retailerInfoManager.RetailerInfo.IsCentreCMK ? Application.Current.Resources["NORTEDORHomeImageStyle"] :  Application.Current.Resources["DefaultHomeImageStyle"];
			Application.Current.Resources["LogoImageStyle"] = _retailerInfoManager.RetailerInfo.IsCentreCMK ? Application.Current.Resources["NORTEDORLogoImageStyle"] : Application.Current.Resources["DefaultLogoImageStyle"];
		}
	}
}

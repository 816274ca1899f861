/*
 * Fills the settings page with the app version and with the currency and culture details of
 * App.RetailerInfo.CultureInfo. LoadProperties runs from Initialize and again on every
 * connectivity change. When no culture is set it stops after the version, so the currency and
 * culture fields keep whatever values they had before.
 */
using Cydarex.Services;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Cydarex.ViewModels
{
    public class SettingsPageViewModel : PageViewModelBase
    {
        #region :: Private Fields ::

        private string _currencySymbol;
        private string _currencyName;
        private string _cultureCode;
        private string _cultureName;
        private string _appVersion;

        #endregion

        #region :: Constructors ::

        public SettingsPageViewModel(
            IOrientationHandler orientationHandler,
            INavigationService navigationService) : base(navigationService, orientationHandler)
        {
            RotatePortait();
        }

        #endregion
        /// <summary>
        /// base.Initialize is not awaited, so LoadProperties runs as soon as the base task first
        /// yields or completes.
        /// </summary>
        public override Task Initialize()
        {
            base.Initialize();
            LoadProperties();
            return Task.CompletedTask;
        }

        public void LoadProperties()
        {
            AppVersion = $"{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}";
            CultureInfo cultureInfo = App.RetailerInfo?.CultureInfo;
            if (cultureInfo == null)
                return;
            // The region is built from the culture name. For example, "en-GB" gives CurrencySymbol
            // "£", CultureCode "en-GB" and CultureName "English (United Kingdom)". A neutral name
            // such as "en" makes the RegionInfo constructor throw ArgumentException.
            RegionInfo regionInfo = new RegionInfo(cultureInfo.Name);
            CurrencySymbol = cultureInfo.NumberFormat.CurrencySymbol;
            CurrencyName = regionInfo.CurrencyEnglishName;
            CultureName = cultureInfo.EnglishName;
            CultureCode = cultureInfo.Name;
        }
        /// <summary>
        /// Reloads whether the device went online or offline, since the values come only from local
        /// retailer info and version tracking.
        /// </summary>
        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            LoadProperties();
        }

        #region :: Public Properties ::

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set => SetProperty(ref _currencySymbol, value);
        }

        public string CurrencyName
        {
            get => _currencyName;
            set => SetProperty(ref _currencyName, value);
        }

        public string CultureCode
        {
            get => _cultureCode;
            set => SetProperty(ref _cultureCode, value);
        }

        public string CultureName
        {
            get => _cultureName;
            set => SetProperty(ref _cultureName, value);
        }

        public string AppVersion
        {
            get => _appVersion;
            set => SetProperty(ref _appVersion, value);
        }

        #endregion
    }
}

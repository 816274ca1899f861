using Cydarex.Managers;
using Cydarex.Services;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class ProfilePageViewModel : PageViewModelBase
    {
        private readonly IUserInfoManager _userInfoManager;
        private string _firstName;
        private string _surname;
        private string _email;
        private string _retailerName;
        private string _centreName;

        public ProfilePageViewModel(IOrientationHandler orientationHandler, IUserInfoManager userInfoManager, INavigationService navigationService)
            : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            // The profile page is always shown in portrait.
            RotatePortait();
        }

        public override System.Threading.Tasks.Task Initialize()
        {
            // Base initialization and loading run on the main thread. The returned task completes
            // at once, so callers that await Initialize do not wait for the properties to be
            // filled.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();

                LoadProperties();
            });

            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);

            // Profile fields are reloaded on every connectivity change.
            LoadProperties();
        }

        /// <summary>
        /// Loads the properties.
        /// </summary>
        private void LoadProperties()
        {
            // UserInfo must not be null here. A missing App.RetailerInfo only leaves the retailer
            // and centre names null.
            var userInfo = _userInfoManager.UserInfo;
            FirstName = userInfo.FirstName;
            Surname = userInfo.Surname;
            Email = userInfo.Email;

            var retailerInfo = App.RetailerInfo;
            RetailerName = retailerInfo?.RetailerName;
            CentreName = retailerInfo?.CentreName;
        }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        /// <summary>
        /// Gets or sets the surname.
        /// </summary>
        /// <value>The surname.</value>
        public string Surname
        {
            get => _surname;
            set => SetProperty(ref _surname, value);
        }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        /// <summary>
        /// Gets or sets the name of the retailer.
        /// </summary>
        /// <value>The name of the retailer.</value>
        public string RetailerName
        {
            get => _retailerName;
            set => SetProperty(ref _retailerName, value);
        }

        /// <summary>
        /// Gets or sets the name of the centre.
        /// </summary>
        /// <value>The name of the centre.</value>
        public string CentreName
        {
            get => _centreName;
            set => SetProperty(ref _centreName, value);
        }
    }
}

/*
 * Shows the details of one discount that is handed in through DiscountPageParam.
 * InitializeWithParam stores the item and copies its store name, details, category and headline
 * into separate bindable properties. When the user navigates back, a ReloadDiscountsPage message
 * is broadcast through the messaging hub so any subscriber to that key can refresh.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Infrastructure;
using Cydarex.Managers;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;


namespace Cydarex.ViewModels
{
    /// <summary>
    /// Receives its DiscountPageParam through InitializeWithParam from IInitializable, after
    /// construction.
    /// </summary>
    public class DiscountPageViewModel : PageViewModelBase, IInitializable<DiscountPageParam>
    {   
        #region Dependecies
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly IMessagingHub _messagingHub;
        private readonly IUserDialogs _userDialogs;
        private readonly IErrorLogger _errorLogger;

        #endregion


        #region DataMembers
        private DiscountItemModel _discountItem;
        private string _navigationBarTitle;
        private string _storeName;
        private string _details;
        private string _category;
        private string _headline;
        #endregion

        #region Getters and Setters

        public DiscountItemModel DiscountItem
        {
            get => _discountItem;
            set => SetProperty(ref _discountItem, value);
        }

        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }

        public ICommand NavigateBackCommand { get; set; }
        public string StoreName
        {
            get => _storeName;
            set => SetProperty(ref _storeName, value);
        }

        public string Details
        {
            get => _details;
            set => SetProperty(ref _details, value);
        }

        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public string Headline
        {
            get => _headline;
            set => SetProperty(ref _headline, value);
        }
        #endregion

        public DiscountPageViewModel(IOrientationHandler orientationHandler,
                                     IUserInfoManager userInfoManager, IMessagingHub messagingHub,
                                     IUserDialogs userDialogs,
                                     INavigationService navigationService,
                                     IErrorLogger errorLogger)
            : base(navigationService, orientationHandler)
        {
            _navigationService = navigationService;
            _messagingHub = messagingHub;
            _userDialogs = userDialogs;
            _errorLogger = errorLogger;

            // The title and portrait orientation are fixed in the constructor and do not depend on
            // the discount shown.
            NavigationBarTitle = "Discounts";
            ShowNavigationBar = true;

            RotatePortait();
        }

        #region Helpers

        public Task InitializeWithParam(DiscountPageParam param = null)
        {
            // With a null parameter nothing is loaded, and every detail property keeps its default
            // null value.
            if (param != null)
            {
                DiscountItem = param.DiscountItemModel;
                // Must follow the DiscountItem assignment because LoadDiscount reads from that
                // property.
                LoadDiscount();
            }
            return Task.CompletedTask;
        }

        public override Task OnNavigatingBack()
        {
            // Broadcast on every back navigation, whether or not anything changed on this page.
            _messagingHub.BroadcastMessage("ReloadDiscountsPage");
            return Task.CompletedTask;
        }

        private void LoadDiscount()
        {
            // Values are copied once, so later changes to the DiscountItem object do not reach
            // these properties unless LoadDiscount runs again.
            StoreName = DiscountItem.StoreName;
            Details = DiscountItem.Details;
            Category = DiscountItem.Category;
            Headline = DiscountItem.Headline;
        }
        #endregion
    }
}

/*
 * Loads staff discounts page by page from a GraphQL query and keeps them in lists for a page that
 * can filter them by category. The first query runs through InitializeDiscounts, which resets the
 * filter items, fetches with no token, builds display items with cropped text and sets both the
 * shown and unfiltered lists. LoadMoreDiscounts uses the stored NextToken to append the next page
 * to the unfiltered list. Every category toggle and every load ends in SetDiscountFilter, which
 * copies the three flags onto the filter items and rebuilds the shown list from the unfiltered
 * one. Lists of five or more items get blank placeholder items appended at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Managers;
using Cydarex.Models.Enums;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Also receives hub messages; only the "ReloadDiscountsPage" key has an effect, and it reruns
    /// the whole first-page load.
    /// </summary>
    public class DiscountsPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        #region private fields

        private readonly IUserInfoManager _userInfoManager = null;
        private readonly INavigationService _navigationService = null;
        private readonly IUserDialogs _userDialogs = null;
        private readonly IGraphQLManager _graphQLManager = null;
        private readonly IUserLoginService _userLoginService = null;
        private readonly IMessagingHub _messagingHub = null;
        private readonly IErrorLogger _errorLogger = null;

        private bool _isFashionSelected = false;
        private bool _isFoodAndBeverageSelected = false;
        private bool _isOtherSelected = false;
        private bool _showLoadMoreButton = false;
        private bool _isRefreshing = false;
        private bool _hasDiscounts = false;
        /// <summary>
        /// Paging cursor returned by the server; LoadMoreDiscounts only queries while it is
        /// non-empty and clears it once a page comes back without one.
        /// </summary>
        private string _nextToken = null;
        private string _navigationBarTitle = null;
        /// <summary>
        /// Serves both as the word count above which details count as long and as the number of
        /// words kept when they are cropped.
        /// </summary>
        int SHORT_POST_WORD_LIMIT = 50;

        /// <summary>
        /// Raw server records, sorted by StoreName on the first load; later pages are appended
        /// unsorted, and only when this list already has items.
        /// </summary>
        List<DiscountData> _discountDataList = new List<DiscountData>();
        /// <summary>
        /// The list currently shown; after a first load it is the same instance as the unfiltered
        /// list until a filter or a later page replaces one of them.
        /// </summary>
        List<DiscountItemModel> _discountItemList = new List<DiscountItemModel>();
        List<DiscountItemModel> _filteredDiscountItemList = new List<DiscountItemModel>();
        /// <summary>
        /// Every loaded item, placeholders included, which each filter pass starts from.
        /// </summary>
        List<DiscountItemModel> _unfilteredDiscountItemList = new List<DiscountItemModel>();
        /// <summary>
        /// Holds one item per category title; SetDiscountFilter matches these titles against exact
        /// strings, so the titles here and there must agree.
        /// </summary>
        List<DiscountFilterItemModel> _discountFilter = new List<DiscountFilterItemModel>();

        #endregion
        public DiscountsPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            IUserDialogs userDialogs,
            IGraphQLManager graphQLManager,
            INavigationService navigationService,
            IUserLoginService userLoginService,
            IMessagingHub messagingHub,
            IErrorLogger errorLogger) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _graphQLManager = graphQLManager;
            _userLoginService = userLoginService;
            _messagingHub = messagingHub;
            _errorLogger = errorLogger;

            // The key must match the one checked in OnMessageReceived for the reload to happen.
            _messagingHub.Subscribe(this, "ReloadDiscountsPage");

            ShowNavigationBar = true;
            RotatePortait();

            // IsPullToRefreshEnabled is computed from IsBusy and IsNetworkOffline, so its change
            // is raised by hand once the refresh finishes.
            RefreshPageCommand = new Command(async () =>
            {
                await RefreshDiscounts();
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            });

            LoadMoreCommand = new Command(async () =>
            {
                await LoadMoreDiscounts();
            });

            SeeMoreCommand = new Command<DiscountItemModel>(async (discountItemModel) =>
            {
                await SeeMoreDiscount(discountItemModel);
            });

            // Each toggle command flips one flag and reapplies the filter at once; the three flags
            // combine, so several categories can be selected together.
            SelectFashionCommand = new Command(() =>
            {
                SetFashion();
            });

            SelectFoodAndBeverageCommand = new Command(() =>
            {
                SetFoodAndBeverage();
            });

            SelectOtherCommand = new Command(() =>
            {
                SetOther();
            });
        }

        #region public command properties

        public ICommand  LoadMoreCommand { get; set; }
        public ICommand  SeeMoreCommand { get; set; }
        public ICommand SelectFashionCommand { get; set; }
        public ICommand SelectFoodAndBeverageCommand { get; set; }
        public ICommand SelectOtherCommand { get; set; }
        public ICommand RefreshPageCommand { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// Identifies this view model to the messaging hub.
        /// </summary>
        public string SubscriberId => "DiscountsPageViewModel";
        /// <summary>
        /// Null when App.RetailerInfo is null; the error handlers then report "N/A".
        /// </summary>
        public string CentreName => App.RetailerInfo?.CentreName.ToString();
        public string RetailerName => App.RetailerInfo?.RetailerName.ToString();
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;

        public bool IsFashionSelected
        {
            get => _isFashionSelected;
            set => SetProperty(ref _isFashionSelected, value);
        }

        public bool IsFoodAndBeverageSelected
        {
            get => _isFoodAndBeverageSelected;
            set => SetProperty(ref _isFoodAndBeverageSelected, value);
        }

        public bool IsOtherSelected
        {
            get => _isOtherSelected;
            set => SetProperty(ref _isOtherSelected, value);
        }

        public List<DiscountData> DiscountDataList
        {
            get => _discountDataList;
            set => SetProperty(ref _discountDataList, value);
        }

        public List<DiscountItemModel> DiscountItemList
        {
            get => _discountItemList;
            set => SetProperty(ref _discountItemList, value);
        }

        public List<DiscountItemModel> FilteredDiscountItemList
        {
            get => _filteredDiscountItemList;
            set => SetProperty(ref _filteredDiscountItemList, value);
        }

        public List<DiscountItemModel> UnfilteredDiscountItemList
        {
            get => _unfilteredDiscountItemList;
            set => SetProperty(ref _unfilteredDiscountItemList, value);
        }

        public List<DiscountFilterItemModel> DiscountFilter
        {
            get => _discountFilter;
            set => SetProperty(ref _discountFilter, value);
        }

        public bool ShowLoadMoreButton
        {
            get => _showLoadMoreButton;
            set => SetProperty(ref _showLoadMoreButton, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Recomputed on read and not raised here.
        /// </summary>
        public bool EnableMoreButton => !IsNetworkOffline;

        public bool HasDiscounts
        {
            get => _hasDiscounts;
            set => SetProperty(ref _hasDiscounts, value);
        }

        public string NextToken
        {
            get => _nextToken;
            set => SetProperty(ref _nextToken, value);
        }

        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }

        #endregion

        #region overriden methods

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            // Raises a change for IsBusy after the base class has taken in the new online state,
            // so bound views read it again.
            OnPropertyChanged(nameof(IsBusy));
        }

        /// <summary>
        /// The load is queued on the main thread and the method returns a completed task straight
        /// away, so a caller awaiting Initialize does not wait for the discounts; base.Initialize
        /// still finishes before LoadProperties starts.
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

        #endregion

        #region private methods

        /// <summary>
        /// Sets the title and runs the first-page load.
        /// </summary>
        private async Task LoadProperties()
        {
            IsRefreshing = false;
            NavigationBarTitle = "Staff Discounts";
            await InitializeDiscounts();
        }

        /// <summary>
        /// Does nothing while offline except clearing IsRefreshing, so the old list stays shown.
        /// </summary>
        private async Task RefreshDiscounts()
        {
            IsRefreshing = false;

            if (IsNetworkOffline)
                return;

            // Clears the shown list in place before reloading; since it can be the same instance
            // as the unfiltered list, both can empty together.
            ClearDiscountsList();
            await InitializeDiscounts();
        }

        /// <summary>
        /// Rebuilds the filter items, queries the first page and reapplies the filter. The category
        /// flags are not reset, so selections made before a reload or refresh carry over to the new
        /// filter items.
        /// </summary>
        private async Task InitializeDiscounts()
        {
            InitializeDiscountFilterCategories();
            var discountsDataList = await QueryDiscountsData();
            // An empty result leaves both lists and HasDiscounts as they were.
            if(discountsDataList.Any() && discountsDataList.Count > 0)
            {
                DiscountItemList = discountsDataList;
                UnfilteredDiscountItemList = discountsDataList;
                HasDiscounts = DiscountItemList.Any();
            }

            // Runs even when nothing came back, so the shown list is always rebuilt from the
            // unfiltered one.
            SetDiscountFilter();
        }

        /// <summary>
        /// Flips the flag, then reapplies the filter so the list follows at once;
        /// SetFoodAndBeverage and SetOther do the same for their categories.
        /// </summary>
        private void SetFashion()
        {
            IsFashionSelected = !IsFashionSelected;
            SetDiscountFilter();
        }

        private void SetFoodAndBeverage()
        {
            IsFoodAndBeverageSelected = !IsFoodAndBeverageSelected;
            SetDiscountFilter();
        }

        private void SetOther()
        {
            IsOtherSelected = !IsOtherSelected;
            SetDiscountFilter();
        }

        /// <summary>
        /// Copies each flag onto the filter item whose title matches exactly; any other title keeps
        /// its selection as it is.
        /// </summary>
        private void SetDiscountFilter()
        {
            foreach(var d in DiscountFilter)
            {
                if(d.Title == "Fashion")
                {
                    d.IsSelected = IsFashionSelected;
                }
                else if(d.Title == "Food and Beverage")
                {
                    d.IsSelected = IsFoodAndBeverageSelected;
                }
                else if (d.Title == "Other")
                {
                    d.IsSelected = IsOtherSelected;
                }
            }

            FillFilterCategories(DiscountFilter);
        }

        private void ClearDiscountsList()
        {
            DiscountItemList.Clear();
        }

        /// <summary>
        /// Creates fresh items for the three fixed categories, all unselected; SetDiscountFilter
        /// then applies the current flags to them.
        /// </summary>
        private void InitializeDiscountFilterCategories()
        {
            var list = new List<DiscountFilterItemModel>();
            var categories = new string[]
            {
                "Fashion",
                "Food and Beverage",
                "Other",
            };

            foreach (var category in categories)
            {
                var item = new DiscountFilterItemModel()
                {
                    Title = category,
                    IsSelected = false
                };
                list.Add(item);
            }

            list.OrderBy(x => x.Title);
            DiscountFilter = list;
        }

        /// <summary>
        /// Fetches the first page and turns it into display items, sorted by store name. It returns
        /// an empty list when nothing came back or the query failed, so callers need not handle
        /// exceptions.
        /// </summary>
        private async Task<List<DiscountItemModel>> QueryDiscountsData()
        {
            var discountsDataList = new List<DiscountItemModel>();       

            try
            {
                ClearErrors();
                IsBusy = true;

                // A null token asks for the first page.
                var discountsData = await _graphQLManager.QueryDiscountsData(null);

                if (discountsData != null)
                {
                    // The button and token are only set when a token comes back; without one they
                    // keep whatever values they had.
                    if (!string.IsNullOrEmpty(discountsData.NextToken))
                    {
                        ShowLoadMoreButton = true;
                        NextToken = discountsData.NextToken;
                    }
                    if (discountsData.DiscountData != null && discountsData.DiscountData.Any())
                    {
                        var sortedDiscountData = discountsData.DiscountData.OrderBy(x => x.StoreName).ToList();
                        DiscountDataList = sortedDiscountData;

                        foreach (var data in sortedDiscountData)
                        {
                            // Details is trimmed before being measured but cropped from the
                            // untrimmed value; a null Details throws here and ends the loop in the
                            // general catch, keeping the items built so far.
                            var isLongDetailsText = IsLongDetailsText(data.Details.Trim());
                            var discountItem = new DiscountItemModel
                            {
                                DiscountId = data.DiscountId,
                                StoreName = data.StoreName,
                                Details = data.Details,
                                ShortDetails = isLongDetailsText ? GetCroppedLongDetailsText(SHORT_POST_WORD_LIMIT, data.Details) + "... " : data.Details,
                                DisplayedDetails = isLongDetailsText ? GetCroppedLongDetailsText(SHORT_POST_WORD_LIMIT, data.Details) + "... " : data.Details,
                                ShowReadMore = isLongDetailsText,
                                Headline = data.Headline,
                                Category = data.Category,
                                IsEmpty = false
                            };

                            discountsDataList.Add(discountItem);
                        }
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                // A rejected session shows the alert and logs the user out instead of adding an
                // error entry.
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                // Builds the context for the error entry, with "N/A" for each value that is null.
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
            }
            finally
            {
                IsBusy = false;
            }
            // Placeholders are added after the try, so they are also appended to the partial list
            // left by a failure.
            AddEmptyItemsToList(discountsDataList);
            return discountsDataList;
        }

        /// <summary>
        /// Pads a list in place and returns that same list. Five or more items on iOS get the
        /// number of placeholders set by ItemPlaceholder, chosen by whether any item shows "read
        /// more"; other platforms get one. For example, six items on Android become seven, while
        /// four items stay four on every platform.
        /// </summary>
        private List<DiscountItemModel> AddEmptyItemsToList(List<DiscountItemModel> discountItems)
        {
            var hasReadMore = discountItems.Where(x => x.ShowReadMore.Equals(true)).Any();
            // One long item in the list is enough to choose the larger placeholder count.
            var numberOfEmptyItemModel = hasReadMore ? (int)ItemPlaceholder.TwoAndaHalfLine : (int)ItemPlaceholder.TwoLines;

            if (discountItems.Count >= 5)
            {
                int loopCountMax = 0;

                if(Device.RuntimePlatform == "iOS")
                {
                    while (loopCountMax < numberOfEmptyItemModel)
                    {
                        var empyDiscountItemModel = new DiscountItemModel()
                        {
                            DiscountId = string.Empty,
                            StoreName = string.Empty,
                            Details = string.Empty,
                            ShortDetails = string.Empty,
                            DisplayedDetails = string.Empty,
                            ShowReadMore = false,
                            Headline = string.Empty,
                            Category = string.Empty,
                            IsEmpty = true
                        };

                        discountItems.Add(empyDiscountItemModel);
                        loopCountMax++;
                    }
                }
                else
                {
                    // Placeholders carry IsEmpty = true and an empty Category, so category
                    // filtering and the IsEmpty check in LoadMoreDiscounts both leave them out.
                    var empyDiscountItemModel = new DiscountItemModel()
                    {
                        DiscountId = string.Empty,
                        StoreName = string.Empty,
                        Details = string.Empty,
                        ShortDetails = string.Empty,
                        DisplayedDetails = string.Empty,
                        ShowReadMore = false,
                        Headline = string.Empty,
                        Category = string.Empty,
                        IsEmpty = true
                    };

                    discountItems.Add(empyDiscountItemModel);
                }
            }

            return discountItems;
        }

        /// <summary>
        /// Fetches the page after NextToken, appends it to the unfiltered list and reapplies the
        /// current filter; with no token it does nothing.
        /// </summary>
        private async Task LoadMoreDiscounts()
        {
            if (!string.IsNullOrEmpty(NextToken))
            {
                try
                {
                    ClearErrors();
                    IsBusy = true;

                    // A page with items but no further token still has its items added below, and
                    // the button is hidden.
                    var discountsData = await _graphQLManager.QueryDiscountsData(NextToken);

                    if (discountsData != null)
                    {
                        if (!string.IsNullOrEmpty(discountsData.NextToken))
                        {
                            ShowLoadMoreButton = true;
                            NextToken = discountsData.NextToken;
                        }
                        else
                        {
                            // the last page: nothing more to load
                            ShowLoadMoreButton = false;
                            NextToken = null;
                        }
                        if (discountsData.DiscountData != null && discountsData.DiscountData.Any())
                        {
                            // Raw records are only appended when the first load already stored
                            // some.
                            if (DiscountDataList != null && DiscountDataList.Any())
                            {
                                foreach (var data in discountsData.DiscountData)
                                {
                                    DiscountDataList.Add(data);
                                }
                            }
                           
                            // New items keep the server order; only the first page is sorted by
                            // store name.
                            foreach (var data in discountsData.DiscountData)
                            {
                                var isLongDetailsText = IsLongDetailsText(data.Details.Trim());
                                var discountItem = new DiscountItemModel
                                {
                                    DiscountId = data.DiscountId,
                                    StoreName = data.StoreName,
                                    Details = data.Details,
                                    ShortDetails = isLongDetailsText ? GetCroppedLongDetailsText(SHORT_POST_WORD_LIMIT, data.Details) + "... " : data.Details,
                                    DisplayedDetails = isLongDetailsText ? GetCroppedLongDetailsText(SHORT_POST_WORD_LIMIT, data.Details) + "... " : data.Details,
                                    ShowReadMore = isLongDetailsText,
                                    Headline = data.Headline,
                                    Category = data.Category
                                };

                                // These go after the placeholders already at the end; the rebuild
                                // below moves the placeholders back to the tail.
                                UnfilteredDiscountItemList.Add(discountItem);
                            }

                            // the list view holds a copy of a plain list: hand it the longer list anew
                            var shownList = UnfilteredDiscountItemList.Where(x => !x.IsEmpty).ToList();
                            // The padding count is worked out again from the full set of real
                            // items, so a new long item can raise the number of iOS placeholders.
                            AddEmptyItemsToList(shownList);
                            // A new list instance replaces the old one before the filter is
                            // reapplied.
                            UnfilteredDiscountItemList = shownList;
                            SetDiscountFilter();
                        }
                    }
                }
                catch (UnAuthorizedException)
                {
                    await ShowAuthenticationPage();
                }
                catch (Exception ex)
                {
                    var infoParam = new InfoPopupDialogParam
                    {
                        UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                        CentreName = CentreName ?? "N/A",
                        RetailerName = RetailerName ?? "N/A"
                    };

                    _errorLogger.Log(ex);
                    AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Wraps the tapped item in a page parameter and pushes the single-discount page.
        /// </summary>
        private async Task SeeMoreDiscount(DiscountItemModel discountItemModel)
        {
            var param = new DiscountPageParam()
            {
                DiscountItemModel = discountItemModel
            };

            await _navigationService.PushToDiscountPage(param);
        }

        /// <summary>
        /// Counts words split on single spaces, dropping the empty entries that runs of spaces
        /// leave; for example "a  b" splits into "a", "" and "b" and counts as two.
        /// </summary>
        private int GetCountOfDetailsText(string postText)
        {
            var wordSplit = postText.Trim().Split(" ", StringSplitOptions.None);
            return wordSplit.IsEmpty() ? 0 : wordSplit.Where(p => !string.IsNullOrEmpty(p)).Count();
        }

        /// <summary>
        /// Either test makes the text long; for example twenty words totalling 120 characters count
        /// as long through the 100-character rule alone.
        /// </summary>
        private bool IsLongDetailsText(string postText)
        {
            return GetCountOfDetailsText(postText) > SHORT_POST_WORD_LIMIT || postText.Length > 100;
        }

        /// <summary>
        /// Keeps the first wordLimitCount space-separated entries and joins them back with single
        /// spaces. Empty entries from repeated spaces count toward the limit. With the twenty-word,
        /// 120-character example, all twenty words are kept, so the short text is the whole text
        /// followed by "... ".
        /// </summary>
        private string GetCroppedLongDetailsText(int wordLimitCount, string postText)
        {
            var wordSplit = postText.Trim().Split(" ", StringSplitOptions.None);
            var cropped = wordSplit.Take(wordLimitCount);
            var result = String.Join(" ", cropped);
            return result;
        }

        /// <summary>
        /// Replaces DiscountFilter with a new list holding the same items, then gathers the
        /// selected titles. With Fashion and Other selected it filters by those two; with none
        /// selected it shows the unfiltered list as it is, without updating HasDiscounts.
        /// </summary>
        private void FillFilterCategories(List<DiscountFilterItemModel> discountFilter)
        {
            try
            {
                ClearErrors();
                IsBusy = true;

                if (discountFilter.Any() && discountFilter.Count > 0)
                {
                    FillDiscountFilterItemValues(discountFilter);

                    var categoryList = new List<string>();

                    foreach (var filter in discountFilter)
                    {
                        if (filter.IsSelected)
                        {
                            categoryList.Add(filter.Title);
                        }
                    }

                    if (categoryList.Any() && categoryList.Count > 0)
                    {
                        UpdateDiscountItems(categoryList);
                    }
                    else
                    {
                        DiscountItemList = UnfilteredDiscountItemList;
                    }
                }
            }
            catch (Exception ex)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies the items into a new list in their current order and assigns it, so
        /// DiscountFilter is always a new instance after a filter pass.
        /// </summary>
        private void FillDiscountFilterItemValues(List<DiscountFilterItemModel> discountFilterItems)
        {
            var items = new List<DiscountFilterItemModel>();

            foreach (var item in discountFilterItems)
            {
                items.Add(item);
            }

            items.OrderBy(x => x.Title);
            DiscountFilter = items;
        }

        /// <summary>
        /// Keeps the unfiltered items whose Category equals one of the selected titles exactly,
        /// case included, and pads them the same way as a fresh page.
        /// </summary>
        private void UpdateDiscountItems(List<string> filterCategories)
        {
            var items = new List<DiscountItemModel>();

            if (filterCategories.Any() && filterCategories.Count > 0)
            {
                foreach (var discountItem in UnfilteredDiscountItemList)
                {
                    // Placeholders have an empty Category, so they never match and are only added
                    // back through the padding below.
                    if (filterCategories.Contains(discountItem.Category))
                    {
                        items.Add(discountItem);
                    }
                }
                AddEmptyItemsToList(items);
            }

            FilteredDiscountItemList = items;
            DiscountItemList = FilteredDiscountItemList;

            // Placeholders are only added to five or more matches, so this is true exactly when at
            // least one real item matched.
            HasDiscounts = DiscountItemList.Any();
        }


        /// <summary>
        /// The alert is awaited, so logout starts only after the user dismisses it.
        /// </summary>
        private async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
            await ProcessUserLogout(_userLoginService);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Any other key is ignored; the reload does not clear the current list or show the refresh
        /// indicator first.
        /// </summary>
        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            if(messageKey == "ReloadDiscountsPage")
            {
                await InitializeDiscounts();
            }
        }

        #endregion
    }
}

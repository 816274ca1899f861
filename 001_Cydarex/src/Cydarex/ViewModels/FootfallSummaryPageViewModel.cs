/*
 * Displays a retailer's footfall summary and a paged feed of announcements, loading both
 * cache-first. Initialize, queued on the main thread, and every connectivity change call
 * LoadProperties, which loads footfall and then announcements. Each section fills its bound
 * collection from the manager's cache, downloads into that cache when online, then fills again
 * from the cache. Announcement paging keeps its next token in the cache: Load More appends the
 * newest cached page, while pull-to-refresh clears the list and reloads everything. An
 * UnAuthorizedException leads to an alert and a logout; other exceptions are logged and added to
 * the error list along with user, centre and retailer details.
 */
using System;
using Cydarex.Constants;
using Amazon.CognitoIdentityProvider.Model;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Cydarex.Managers;
using Cydarex.Services;
using Cydarex.Models.ItemModels;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Threading.Tasks;
using Cydarex.Enums;
using Xamarin.CommunityToolkit.Helpers;
using Cydarex.Models.Parameters;
using Cydarex.Utitlities;
using Cydarex.Models.Entities;
using Cydarex.Extensions;
using Xamarin.Essentials;
using Cydarex.Exceptions;

namespace Cydarex.ViewModels
{
    public class FootfallSummaryPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Shared by IsLongPost and GetCroppedLongPostText, so the cropped preview matches the
        /// threshold. For example, a 51-word post counts as long and shows its first 50 words.
        /// </summary>
        private int SHORT_POST_WORD_LIMIT = 50;

        private readonly IAnnouncementsDataManager _announcementsDataManager;
        /// <summary>
        /// Created up front so that ClearAnnouncementsDataList and the Any() checks in
        /// FillAnnouncementsDataListFromCache can run before any load has replaced the collection.
        /// </summary>
        private ObservableCollection<AnnouncementDataItemModel> _announcementsDataList = new ObservableCollection<AnnouncementDataItemModel>();

        private readonly IFootfallDataManager _footfallDataManager;
        private bool _hasFootfall;
        private bool _hasFootfallLastUpdate;
        private bool _isRefreshing;
        private FootfallSummaryData _footfallSummaryData;
        /// <summary>
        /// Stays null until the cache first holds footfall items, which is why the finally block in
        /// InitializeFootfallData checks for null.
        /// </summary>
        private ObservableCollection<FootfallSummaryListData> _footfallSummaryDataList;
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IUserLoginService _userLoginService;
        private string _footfallLastUpdated;
        private string _footfallCount;
        private bool _showLoadMoreButton;
        private string _navigationBarTitle;

        public FootfallSummaryPageViewModel(
            IOrientationHandler orientationHandler,
            IAnnouncementsDataManager announcementsDataManager,
            IFootfallDataManager footfallDataManager,
            IUserInfoManager userInfoManager,
            INavigationService navigationService,
            IUserDialogs userDialogs,
            IUserLoginService userLoginService) : base(navigationService, orientationHandler)
        {
            _announcementsDataManager = announcementsDataManager;
            _footfallDataManager = footfallDataManager;
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _userLoginService = userLoginService;

            IsRefreshing = false;
            ShowNavigationBar = true;
            RotatePortait();
            // These commands wrap async methods in async lambdas. Each wrapped method catches its
            // own exceptions and reports them through the error list.
            RefreshPageCommand = new Command(async () => await OnRefresh());
            LoadMoreAnnouncementsCommand = new Command(async () => await LoadMoreAnnouncements());
            ReadMoreCommand = new Command<AnnouncementDataItemModel>(OnReadMoreClicked);
            ImageTappedCommand = new Command<AnnouncementDataItemModel>(OnImageTapped);
            // Sets the flag that OnImageTapped checks, so a tap does nothing until the image has
            // finished loading.
            ImageFinishedLoadingCommand = new Command<AnnouncementDataItemModel>((item) =>
            {
                item.ImageLoaded = true;
            });
        }

        public ICommand ImageFinishedLoadingCommand { get; set; }

        public ICommand ImageTappedCommand { get; set; }

        public ICommand ReadMoreCommand { get; set; }

        public ICommand LoadMoreAnnouncementsCommand { get; set; }

        public ICommand RefreshPageCommand { get; set; }

        public bool HasFootfall
        {
            get => _hasFootfall;
            set => SetProperty(ref _hasFootfall, value);
        }

        public bool HasFootfallLastUpdate
        {
            get => _hasFootfallLastUpdate;
            set => SetProperty(ref _hasFootfallLastUpdate, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public FootfallSummaryData FootfallSummaryData
        {
            get => _footfallSummaryData;
            set => SetProperty(ref _footfallSummaryData, value);
        }

        public ObservableCollection<FootfallSummaryListData> FootfallSummaryDataList
        {
            get => _footfallSummaryDataList;
            set => SetProperty(ref _footfallSummaryDataList, value);
        }

        public ObservableCollection<AnnouncementDataItemModel> AnnouncementsDataList
        {
            get => _announcementsDataList;
            set => SetProperty(ref _announcementsDataList, value);
        }

        /// <summary>
        /// Returns null when RetailerInfo is unset. The error handlers replace a null centre or
        /// retailer name with "N/A".
        /// </summary>
        public string CentreGuid => App.RetailerInfo?.CentreGuid.ToString();

        public string CentreName => App.RetailerInfo?.CentreName;

        /// <summary>
        /// Sent to DownloadFootfallDataToCache as the key for the footfall download.
        /// </summary>
        public string RetailerGuid => App.RetailerInfo.RetailerGuid.ToString();

        public string RetailerName => App.RetailerInfo?.RetailerName;

        /// <summary>
        /// This value has no backing field, so bindings only re-read it when Initialize or
        /// OnConnectivityStateChanged raises OnPropertyChanged for it after loading.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;

        public bool EnableMoreButton => !IsNetworkOffline;

        public string FootfallLastUpdated
        {
            get => _footfallLastUpdated;
            set => SetProperty(ref _footfallLastUpdated, value);
        }

        public string FootfallCount
        {
            get => _footfallCount;
            set => SetProperty(ref _footfallCount, value);
        }
        public bool ShowLoadMoreButton
        {
            get => _showLoadMoreButton;
            set => SetProperty(ref _showLoadMoreButton, value);
        }

        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }

        /// <summary>
        /// Queues the loading and returns a completed task straight away, so a caller awaiting
        /// Initialize does not wait for any data. base.Initialize finishes before LoadProperties
        /// starts.
        /// </summary>
        public override Task Initialize()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();
                await LoadProperties();
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reloads both sections on every connectivity change, so moving from offline to online
        /// starts the downloads. It is async void because it overrides a void member.
        /// </summary>
        public async override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            await LoadProperties();
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        #region Footfall Summary Region

        /// <summary>
        /// The headline count and date come from the first cached item, and a formatted count of
        /// "00" is shown as "0". HasFootfallLastUpdate is reset first, so it stays false when the
        /// cache is empty. An empty cache also leaves FootfallSummaryDataList as it was.
        /// </summary>
        private void FillFootfallDataListFromCache()
        {
            var footfallSummaryCache = _footfallDataManager.GetFootfallDataFromCache();

            var dataList = footfallSummaryCache?.FootfallDataItems;

            HasFootfallLastUpdate = false;

            if (dataList != null && dataList.Any())
            {
                var footfallCount = HelperMethodsUtil.CommaFormatNumber(dataList.FirstOrDefault().FootfallCount);

                FootfallSummaryDataList = new ObservableCollection<FootfallSummaryListData>(dataList);
                FootfallCount = (!string.IsNullOrEmpty(footfallCount) && !footfallCount.Equals("00")) ? footfallCount : "0";
                // The date source is chosen in order: the first item's LastUpdated, then the
                // cache's LastUpdateTime, then the literal "Unknown". If both timestamps are null,
                // "Unknown" is shown.
                FootfallLastUpdated = dataList.FirstOrDefault().LastUpdated != null ? ((DateTime)dataList.FirstOrDefault().LastUpdated).Friendly(true) : footfallSummaryCache.LastUpdateTime != null ? ((DateTime)footfallSummaryCache.LastUpdateTime).Friendly(true) : "Unknown";

                HasFootfallLastUpdate = true;
            }
        }

        /// <summary>
        /// IsBusy is set to true only when a download really starts. The finally block in
        /// InitializeFootfallData clears it.
        /// </summary>
        private async Task DownloadFootfallDataCache()
        {
            if (!IsNetworkOffline)
            {
                IsBusy = true;
                await _footfallDataManager.DownloadFootfallDataToCache(RetailerGuid);
            }
        }

        /// <summary>
        /// IsRefreshing is cleared straight away. When offline, the refresh does nothing, so the
        /// current lists stay on screen.
        /// </summary>
        private async Task OnRefresh()
        {
            IsRefreshing = false;

            if (IsNetworkOffline)
            {
                return;
            }

            // If the list is not empty, the first fill in InitializeAnnouncementsDataList appends
            // the last cached page instead of replacing the list. Clearing it here makes the
            // reload start from the whole cache.
            ClearAnnouncementsDataList();

            await LoadProperties();
        }

        private async Task LoadProperties()
        {
            IsRefreshing = false;
            // Set to true before loading. The finally block in InitializeFootfallData then
            // recomputes it from the list that was actually loaded.
            HasFootfall = true;
            NavigationBarTitle = "Footfall Benchmarks";

            await InitializeFootfallData();
            await InitializeAnnouncementsDataList();
        }

        private void ClearAnnouncementsDataList()
        {
            AnnouncementsDataList.Clear();
        }

        /// <summary>
        /// Runs after the list fill and overwrites FootfallCount and FootfallLastUpdated with the
        /// cache-level values, so those win over the per-item values. When the cache is null,
        /// HasFootfallLastUpdate stays false and the earlier values remain.
        /// </summary>
        private void UpdateDateLastUpdated()
        {
            var footfallSummaryCache = _footfallDataManager.GetFootfallDataFromCache();
            HasFootfallLastUpdate = false;
            if (footfallSummaryCache == null)
            {
                return;
            }

            FootfallCount = (!string.IsNullOrEmpty(footfallSummaryCache.FootfallCount) && !footfallSummaryCache.FootfallCount.Equals("00")) ? footfallSummaryCache.FootfallCount : "0";
            FootfallLastUpdated = footfallSummaryCache.LastUpdateTime != null ? ((DateTime)footfallSummaryCache.LastUpdateTime).Friendly(true) : "Unknown";

            HasFootfallLastUpdate = true;
        }

        /// <summary>
        /// Cached data is shown first, so the page displays something during the download. The list
        /// is filled again only when online, because offline no download took place. The finally
        /// block runs even after an error, so HasFootfall and IsBusy always end up matching the
        /// loaded list.
        /// </summary>
        private async Task InitializeFootfallData()
        {
            try
            {
                ClearErrors();

                FillFootfallDataListFromCache();

                await DownloadFootfallDataCache();

                if (!IsNetworkOffline)
                {
                    FillFootfallDataListFromCache();
                }
                UpdateDateLastUpdated();
            }
            catch (UnAuthorizedException)
            {
                // Goes to the alert-and-logout path instead of recording the failure as a page
                // error.
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                // Context attached to the error entry, with "N/A" for any value that is missing.
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                HasFootfall = FootfallSummaryDataList != null && FootfallSummaryDataList.Any();
                IsBusy = false;
            }
        }

        #endregion Footfall Summary Region

        #region Announcements Region

        /// <summary>
        /// Reads the stored next token, downloads that page, then appends only the newest cached
        /// page. The button stays visible only while the cache still holds a further token and the
        /// list has items.
        /// </summary>
        private async Task LoadMoreAnnouncements()
        {
            try
            {
                var latestNextTokenFromCache = _announcementsDataManager.GetLatestNextTokenFromCache(AnnouncementType.Springboard);
                await DownloadAnnouncementsCache(latestNextTokenFromCache);
                FillAnnouncementsDataListFromCache(false);

                var newlatestNextTokenFromCache = _announcementsDataManager.GetLatestNextTokenFromCache(AnnouncementType.Springboard);
                ShowLoadMoreButton = (!string.IsNullOrEmpty(newlatestNextTokenFromCache) && AnnouncementsDataList.Any());

            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The first fill shows whatever is cached, or appends the last page if the list already
        /// has items. The download then asks for the first page with an empty token, and the second
        /// fill replaces the list with everything now in the cache.
        /// </summary>
        private async Task InitializeAnnouncementsDataList()
        {
            try
            {
                FillAnnouncementsDataListFromCache(false);
                await DownloadAnnouncementsCache(string.Empty);
                FillAnnouncementsDataListFromCache(true);

                string latestNextToken = _announcementsDataManager.GetLatestNextTokenFromCache(AnnouncementType.Springboard);
                UpdateLoadMoreButtonVisibility(latestNextToken);
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// An empty cache leaves the list untouched. In append mode only the last cached entity is
        /// added. For example, if the cache holds pages A and B and the list shows A, then B is
        /// appended. Replace mode rebuilds the list from all the cached items.
        /// </summary>
        private void FillAnnouncementsDataListFromCache(bool replaceExisting)
        {
            var announcementsItems = GetAnnouncementsItemsFromCache();

            if (announcementsItems.IsEmpty())
            {
                return;
            }

            if (AnnouncementsDataList.Any() && !replaceExisting)
            {
                var latestAnnouncementsFromCache = _announcementsDataManager.GetAnnouncementDataFromCache(AnnouncementType.Springboard);

                var lastAnnouncements = latestAnnouncementsFromCache.LastOrDefault();

                if (lastAnnouncements != null)
                {
                    AnnouncementsListAddRangeItems(lastAnnouncements);
                }
            }
            else
            {
                SetAnnouncementsList(announcementsItems);
            }
        }

        /// <summary>
        /// Converts each item in the page and adds them all in a single AddRange call on the
        /// existing collection, so the view keeps its current instance.
        /// </summary>
        private void AnnouncementsListAddRangeItems(AnnouncementDataEntity lastAnnouncements)
        {
            List<AnnouncementDataItemModel> announcementData = new List<AnnouncementDataItemModel>();

            foreach (var item in lastAnnouncements.AnnouncementItems)
            {
                announcementData.Add(ConvertToItemData(item));
            }

            AnnouncementsDataList.AddRange(announcementData);
        }

        /// <summary>
        /// Replaces the collection instance. SetProperty then raises a change, so the view binds to
        /// the new list.
        /// </summary>
        private void SetAnnouncementsList(IEnumerable<AnnouncementDataItemModel> announcementsItems)
        {
            AnnouncementsDataList = new ObservableCollection<AnnouncementDataItemModel>(announcementsItems);
        }

        /// <summary>
        /// Fetches the Springboard announcements for the given token. An empty token requests the
        /// first page.
        /// </summary>
        private async Task DownloadAnnouncementsCache(string nextToken)
        {
            if (!IsNetworkOffline)
            {
                IsBusy = true;
                await _announcementsDataManager.DownloadAnnouncementsDataToCache(AnnouncementType.Springboard, "SPRINGBOARD", nextToken);
            }
        }

        /// <summary>
        /// Flattens every cached page into one list, keeping the cache's order. A null cache gives
        /// an empty list, which FillAnnouncementsDataListFromCache treats as nothing to show.
        /// </summary>
        private IEnumerable<AnnouncementDataItemModel> GetAnnouncementsItemsFromCache()
        {
            var announcementDataCache = _announcementsDataManager.GetAnnouncementDataFromCache(AnnouncementType.Springboard);
            var itemModels = new List<AnnouncementDataItemModel>();

            if (announcementDataCache != null)
            {
                foreach (var item in announcementDataCache)
                {
                    foreach (var dataItem in item.AnnouncementItems)
                    {
                        itemModels.Add(ConvertToItemData(dataItem));
                    }
                }
            }

            return itemModels;
        }

        /// <summary>
        /// Builds the display model. A long post gets a cropped preview ending in "... " and a Read
        /// More flag. The created time is converted to local time before formatting, while the
        /// elapsed text comes from the raw PostDate.
        /// </summary>
        private AnnouncementDataItemModel ConvertToItemData(AnnouncementDataItemEntity dataItemEntity)
        {
            // The text is trimmed only for the length test. The stored PostText keeps its original
            // whitespace.
            bool isLongPost = IsLongPost(dataItemEntity.PostText.Trim());

            return new AnnouncementDataItemModel
            {
                CentreGuid = dataItemEntity.CentreGuid,
                CreatedDateTime = dataItemEntity.PostDate.ToLocalDateTime().Friendly(true),
                ImageUrl = dataItemEntity.ImageUrl,
                PostText = dataItemEntity.PostText,
                ListItemPostText = isLongPost ? GetCroppedLongPostText(SHORT_POST_WORD_LIMIT, dataItemEntity.PostText) + "... " : dataItemEntity.PostText,
                ElapsedTimeText = dataItemEntity.PostDate.GetHumanizedElapsedTime(),
                ShowReadMore = isLongPost
            };
        }

        /// <summary>
        /// A post counts as long if it has more than 50 non-empty words or more than 500
        /// characters. For example, 40 words of 15 characters each is about 640 characters, so that
        /// post is long even though it is under the word limit.
        /// </summary>
        private bool IsLongPost(string postText)
        {
            return GetCountOfPostTextWords(postText) > SHORT_POST_WORD_LIMIT || postText.Length > 500;
        }

        /// <summary>
        /// Splits on single spaces only, so each doubled space produces an empty entry, and those
        /// entries are filtered out. For example, "a  b" splits into "a", "" and "b", which counts
        /// as 2.
        /// </summary>
        private int GetCountOfPostTextWords(string postText)
        {
            string[] textWords = postText.Trim().Split(" ");

            if (textWords.IsEmpty())
            {
                return 0;
            }

            return textWords.Where(p => !string.IsNullOrEmpty(p)).Count();
        }

        /// <summary>
        /// Take also counts the empty entries left by repeated spaces, so with doubled spaces the
        /// preview holds fewer visible words than the limit.
        /// </summary>
        private string GetCroppedLongPostText(int wordLimitCount, string postText)
        {
            string[] textWords = postText.Trim().Split(" ");

            var croppedTexts = textWords.Take(wordLimitCount);

            return string.Join(" ", croppedTexts);
        }

        /// <summary>
        /// The button appears only when the cache still has a next token and at least one
        /// announcement is listed.
        /// </summary>
        private void UpdateLoadMoreButtonVisibility(string latestNextToken)
        {
            ShowLoadMoreButton = (!string.IsNullOrEmpty(latestNextToken) && AnnouncementsDataList.Any());
        }

        /// <summary>
        /// Expands the item in place. The item stays expanded until the list is rebuilt from the
        /// cache, because ConvertToItemData creates fresh, collapsed models.
        /// </summary>
        private void OnReadMoreClicked(AnnouncementDataItemModel data)
        {
            data.ShowReadMore = false;
            data.ListItemPostText = data.PostText;
        }

        /// <summary>
        /// Ignores the tap when the item has no image URL, or before ImageFinishedLoadingCommand
        /// has marked the image as loaded.
        /// </summary>
        private async void OnImageTapped(AnnouncementDataItemModel item)
        {
            if (string.IsNullOrEmpty(item.ImageUrl))
            {
                return;
            }

            if (!item.ImageLoaded)
            {
                return;
            }

            await _navigationService.PushToImageUrlDialog(item.ImageUrl);
        }

        #endregion Announcements Region

        /// <summary>
        /// The alert is awaited before the logout, so the message appears before the logout runs.
        /// </summary>
        private async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated, null);

            await ProcessUserLogout(_userLoginService);
        }
    }

}

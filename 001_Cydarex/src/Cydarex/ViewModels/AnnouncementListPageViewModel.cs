/*
 * Shows a page of centre announcements that fills from a local cache first and then refreshes from
 * the network. Cached pages are flattened into item models, and long posts get a shortened preview
 * with a read-more link. A continuation token stored in the cache drives the load-more button, and
 * each load-more call appends only the newest cached page. Initial load, pull-to-refresh,
 * reconnection and load-more all share the same error handling: an unauthorized response alerts
 * the user and logs them out. Any other failure is logged and queued as an error message, and
 * IsBusy is cleared at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Managers;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class AnnouncementListPageViewModel : PageViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IUserInfoManager _userInfoManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IUserDialogs _userDialogs;
        private readonly IAnnouncementsDataManager _announcementsManager;
        
        private string _navigationBarTitle;
        private bool _isRefreshing;
        private bool _showLoadMoreButton;
        /// <summary>
        /// This is a word count. IsLongPost also treats any post over 500 characters as long,
        /// whatever its word count.
        /// </summary>
        private int SHORT_POST_WORD_LIMIT = 50;
        
        /// <summary>
        /// The list is replaced wholesale by SetAnnouncementListData when refreshed, and appended
        /// to in place by AnnouncementListAddRangeItems when more items load.
        /// </summary>
        private ObservableCollection<AnnouncementDataItemModel> _announcementsListData = new ObservableCollection<AnnouncementDataItemModel>();

        public AnnouncementListPageViewModel(IOrientationHandler orientationHandler, INavigationService navigationService, IUserInfoManager userInfoManager, IUserLoginService userLoginService, IUserDialogs userDialogs,
                    IAnnouncementsDataManager announcementsManager) : base(navigationService, orientationHandler)
        {
            _navigationService = navigationService;
            _userInfoManager = userInfoManager;
            _userLoginService = userLoginService;
            _userDialogs = userDialogs;
            _announcementsManager = announcementsManager;
            
            NavigationBarTitle = App.RetailerInfo?.CultureInfo?.Name.Equals("en-GB") == true ? "Centre News" : "Center News";
            ShowNavigationBar = true;
            RotatePortait();

            ReadMoreCommand = new Command<AnnouncementDataItemModel> (OnReadMoreClicked);
            LoadMoreAnnouncementsCommand = new Command(async () => await LoadMoreAnnouncements());
            ImageTappedCommand = new Command<AnnouncementDataItemModel>(OnImageTapped);
            // Setting ImageLoaded here is what lets OnImageTapped open the full image. Taps before
            // the image has loaded are ignored.
            ImageFinishedLoadingCommand = new Command<AnnouncementDataItemModel>((item) => item.ImageLoaded = true);
            RefreshPageCommand = new Command(async () => await OnRefresh());
        }

        public ICommand ImageFinishedLoadingCommand { get; set; }
        public ICommand ImageTappedCommand { get; set; }
        public ICommand ReadMoreCommand { get; set; }
        public ICommand LoadMoreAnnouncementsCommand { get; set; }
        public ICommand RefreshPageCommand { get; set; }
        public bool HasAnnouncements => AnnouncementsListData.Any();
        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }
        /// <summary>
        /// This and EnableMoreButton are computed and raise no change events of their own, so
        /// Initialize and OnConnectivityStateChanged raise them explicitly after reloading.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;
        
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }
        
        public bool ShowLoadMoreButton
        {
            get => _showLoadMoreButton;
            set => SetProperty(ref _showLoadMoreButton, value);
        }
        
        public bool EnableMoreButton => !IsNetworkOffline;
        
        public ObservableCollection<AnnouncementDataItemModel> AnnouncementsListData
        {
            get => _announcementsListData;
            set => SetProperty(ref _announcementsListData, value);
        }
        
        /// <summary>
        /// The load is queued on the main thread and a completed task is returned at once. Callers
        /// awaiting Initialize therefore do not wait for the list to fill.
        /// </summary>
        public override Task Initialize()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();
                await LoadProperties();
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
                OnPropertyChanged(nameof(EnableMoreButton));
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every connectivity change reloads the list. When offline, the download step is skipped,
        /// so only cached data is shown.
        /// </summary>
        public override async void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            await LoadProperties();
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            OnPropertyChanged(nameof(EnableMoreButton));
        }
        
        private void OnReadMoreClicked(AnnouncementDataItemModel data)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // An empty or null ImageUrl falls back to the embedded placeholder image rather
                // than building a Uri.
                var param = new AnnouncementDetailPageParam()
                {
                    ImageSource = !string.IsNullOrEmpty(data.ImageUrl) ? ImageSource.FromUri(new Uri(data.ImageUrl)) : ImageSource.FromResource("img_placeholder.png"),
                    ElapsedTimeText = data.ElapsedTimeText,
                    PostText = data.PostText,
                    PostDateText = data.CreatedDateTime
                };
                
                await _navigationService.PushToAnnouncementDetailPage(param);
            });
        }
        
        /// <summary>
        /// The refresh spinner is cleared first so it stops even when offline. Offline, the
        /// existing list is kept. Online, it is emptied so that the first cache fill replaces it
        /// rather than appending.
        /// </summary>
        private async Task OnRefresh()
        {
            IsRefreshing = false;
            
            if(IsNetworkOffline)
                return;

            AnnouncementsListData.Clear();

            await LoadProperties();
        }

        private async void OnImageTapped(AnnouncementDataItemModel item)
        {
            if (string.IsNullOrEmpty(item.ImageUrl))
                return;
            if (!item.ImageLoaded)
                return;
            
            await _navigationService.PushToImageUrlDialog(item.ImageUrl);
        }
        
        /// <summary>
        /// The cached token points to the next page. After downloading, the append pass adds only
        /// the last cached page, and the button stays visible while the server still returns a
        /// token.
        /// </summary>
        private async Task LoadMoreAnnouncements()
        {
            try
            {
                //  Get last token
                string latestNextTokenFromCache = _announcementsManager.GetLatestNextTokenFromCache(AnnouncementType.Centre);

                // Download announcements into the cache
                await DownloadAnnouncementsDataCache(latestNextTokenFromCache);

                //  Update on ItemsSource news list on load more.
                FillAnnouncementListFromCache(false);
                
                //  Update load more button visibility
                string newlatestNextTokenFromCache = _announcementsManager.GetLatestNextTokenFromCache(AnnouncementType.Centre);
                ShowLoadMoreButton = !string.IsNullOrEmpty(newlatestNextTokenFromCache) && HasAnnouncements;
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }    
            catch (Exception ex)
            {
                var infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = App.RetailerInfo?.CentreName ?? "N/A",
                    RetailerName = App.RetailerInfo?.RetailerName ?? "N/A"
                };
                
                LogError(ex);
                AddToErrorMessageList(infoParam, new []{ex.Message});
            }
            finally
            {
                // Balances the IsBusy = true set in DownloadAnnouncementsDataCache, including when
                // the download throws.
                IsBusy = false;
            }

        }
        
        private async Task LoadProperties()
        {
            //  Turn off Refreshing status if started.
            IsRefreshing = false;
            
            //  Set News List Item Source
            await InitializeAnnouncementList();
        }
        
        /// <summary>
        /// Flattens every cached page, in cache order, into a single list of item models. A null
        /// cache yields an empty list.
        /// </summary>
        private IEnumerable<AnnouncementDataItemModel> GetAnnouncementDataItemsFromCache()
        {
            var announcements = _announcementsManager.GetAnnouncementDataFromCache(AnnouncementType.Centre);

            var itemList = new List<AnnouncementDataItemModel>();
            if (announcements != null)
            {
                foreach (var announcement in announcements)
                {
                    foreach (var NewsFeedItem in announcement.AnnouncementItems)
                    {
                        itemList.Add(ConvertToItemData(NewsFeedItem));
                    }
                }
            }
            return itemList;
        }
        
        private bool IsLongPost(string postText)
        {
            // For example, a 30-word post of 600 characters counts as long, and so does a 51-word
            // post of 300 characters.
            return GetCountOfPostTextWords(postText) > SHORT_POST_WORD_LIMIT || postText.Length > 500;
        }
        
        private int GetCountOfPostTextWords(string postText)
        {
            // Splitting on single spaces leaves empty entries where spaces repeat. For example, "a
            // b" splits into "a", "", "b", and the filter below counts 2 words.
            var words = postText.Trim().Split(" ");
            if (words.IsEmpty())
                return 0;
            
            return words.Where(p => !string.IsNullOrEmpty(p)).Count();
        }
        
        private AnnouncementDataItemModel ConvertToItemData(AnnouncementDataItemEntity dataItemEntity)
        {
            // Trimming only affects the long-post check. PostText keeps the untrimmed original.
            bool isLongPost = IsLongPost(dataItemEntity.PostText.Trim());
            
            return new AnnouncementDataItemModel()
            {
                CentreGuid = dataItemEntity.CentreGuid,
                CreatedDateTime = dataItemEntity.PostDate.ToString("MMMM d, yyyy"),
                ImageUrl = dataItemEntity.ImageUrl,
                
                PostText = dataItemEntity.PostText,
                ListItemPostText = isLongPost ? GetCroppedLongPostText(SHORT_POST_WORD_LIMIT, dataItemEntity.PostText) + "... ": dataItemEntity.PostText,
                
                ElapsedTimeText = DateTimeUtil.GetHumanizedElapsedTime(dataItemEntity.PostDate),
                ShowReadMore = isLongPost
            };
        }
        
        private string GetCroppedLongPostText(int wordLimitCount, string postText)
        {
            var postDetails = postText.Trim().Split(" ");
            // Take counts every split piece, including empty ones from repeated spaces. This is
            // unlike GetCountOfPostTextWords, which filters them out.
            var croppedPostDetails = postDetails.Take(wordLimitCount);
            return string.Join(" ", croppedPostDetails);
        }

        /// <summary>
        /// Converts one cached page and appends it with a single AddRange call.
        /// </summary>
        private void AnnouncementListAddRangeItems(AnnouncementDataEntity lastAnnouncement)
        {
            List<AnnouncementDataItemModel> announcementItems = new List<AnnouncementDataItemModel>();
            
            foreach (AnnouncementDataItemEntity announcement in lastAnnouncement.AnnouncementItems)
            {
                announcementItems.Add(ConvertToItemData(announcement));
            }
            
            AnnouncementsListData.AddRange(announcementItems);
        }
        
        /// <summary>
        /// When the cache is empty, the list is left untouched. When the list already has items and
        /// replaceExisting is false, only the last cached page is appended. Otherwise the whole
        /// list is rebuilt from all cached items.
        /// </summary>
        private void FillAnnouncementListFromCache(bool replaceExisting)
        {
            try
            {
                var announcementItems = GetAnnouncementDataItemsFromCache();
                if (!announcementItems.IsEmpty())
                {
                    if (HasAnnouncements && !replaceExisting)
                    {
                        var newsFeedDataList = _announcementsManager.GetAnnouncementDataFromCache(AnnouncementType.Centre);
                        AnnouncementDataEntity lastAnnouncement = newsFeedDataList.LastOrDefault();
                        if (lastAnnouncement != null)
                        {
                            AnnouncementListAddRangeItems(lastAnnouncement);
                        }
                    }
                    else
                    {
                        SetAnnouncementListData(announcementItems);
                    }
                }
            }
            catch (JsonException ex)
            {
                // A JSON error whose message mentions NewsFeedDataEntity wipes the announcement
                // cache so the next download can rebuild it. Every other JSON error is rethrown to
                // the caller's handler.
                if (ex.Message.Contains("NewsFeedDataEntity"))
                {
                    //  Clear Announcement Data Cache Files
                    _announcementsManager.ClearAnnouncementDataCache();
                }
                else
                    throw ex;
            }
        }
        
        private void SetAnnouncementListData(IEnumerable<AnnouncementDataItemModel> announcementItems)
        {
            // Assigning a new collection goes through SetProperty, which raises a single change
            // notification for the list instead of one event per item.
            AnnouncementsListData = new ObservableCollection<AnnouncementDataItemModel>(announcementItems);
        }
        
        private async Task DownloadAnnouncementsDataCache(string nextToken)
        {
            // Offline, this returns before touching IsBusy, so no download is attempted and the
            // cache is left as it is.
            if(IsNetworkOffline)
                return;
            
            IsBusy = true;

            // If RetailerInfo is null, the centre id passed to the manager is null.
            string centreGuId = App.RetailerInfo?.CentreGuid.ToString();

            // Download announcements into the cache
            await _announcementsManager.DownloadAnnouncementsDataToCache(AnnouncementType.Centre, centreGuId, nextToken);
        }

        private void UpdateLoadMoreButtonVisibility(string latestNextToken)
        {
            // The button needs both a next token and at least one item. For example, a token with
            // an empty list keeps the button hidden.
            ShowLoadMoreButton = !string.IsNullOrEmpty(latestNextToken) && HasAnnouncements;
        }
        
        private async Task ShowAuthenticationPage()
        {
            // The alert is awaited before logout, so the user dismisses the message before the
            // session is ended.
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
            await ProcessUserLogout(_userLoginService);
        }
        
        /// <summary>
        /// Cached items are shown immediately, then the first page is downloaded with an empty
        /// token. The list is then rebuilt from the fresh cache, and the token left behind decides
        /// whether load-more is offered.
        /// </summary>
        private async Task InitializeAnnouncementList()
        {
            try
            {
                //  Show cache data first
                FillAnnouncementListFromCache(false);

                // Download cache if we are in online mode
                await DownloadAnnouncementsDataCache(string.Empty);
                
                //  Show latest content
                FillAnnouncementListFromCache(true);

                //  Update load more button visibility
                string latestNextToken = _announcementsManager.GetLatestNextTokenFromCache(AnnouncementType.Centre);
                UpdateLoadMoreButtonVisibility(latestNextToken);
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                var infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = App.RetailerInfo?.CentreName ?? "N/A",
                    RetailerName = App.RetailerInfo?.RetailerName ?? "N/A"
                };
                
                LogError(ex);
                AddToErrorMessageList(infoParam, new []{ex.Message});
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

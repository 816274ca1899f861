/*
 * Drives the chat list page by building ChatItemModel rows from chats and showing them newest
 * first. Online, it fetches all chats over GraphQL, then runs one more query per chat for its
 * messages to get a preview line and timestamp. Offline, it reads cached chat items and overlays
 * any messages that were sent while offline and are still cached. Three lists share the state:
 * ChatItems holds the full set, SearchChatItems holds search hits, and ChatItemList is whichever
 * of them the page is showing. Messaging-hub keys, pull-to-refresh and reconnects all funnel into
 * LoadChats or RefreshChats, and every online rebuild saves the first 20 displayed items for later
 * offline use.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Managers;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Registers with the messaging hub under SubscriberId as soon as it is constructed. The hub
    /// then reaches it through the two-argument OnMessageReceived near the end, which picks a
    /// handler by key.
    /// </summary>
    public class ChatPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IChatDataManager _chatDataManager;
        private readonly IMessageDataManager _messageDataManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IMessagingHub _messagingHub;

        private string _search;
        private bool _hasSearch;
        private bool _isRefreshing;
        /// <summary>
        /// Raw chats from the last successful server query. InitializeChatItemList reads this list
        /// and turns it into ChatItems.
        /// </summary>
        private List<ChatData> _chatList;
        /// <summary>
        /// Full set of chat rows, kept aside while a search is showing so DeleteSearchText can
        /// bring it back. ReloadChats appends to it in place and InitializeChatItemList replaces it
        /// whole.
        /// </summary>
        private List<ChatItemModel> _chatItems = new List<ChatItemModel>();
        /// <summary>
        /// Rows built from the last search's hits. They stay separate from ChatItems so clearing
        /// the search does not need a refetch.
        /// </summary>
        private List<ChatItemModel> _searchChatItems = new List<ChatItemModel>();
        /// <summary>
        /// The sequence the page binds to, usually a lazy descending-by-timestamp query over
        /// ChatItems or SearchChatItems. LoadChats and RefreshChats reset it to an empty list
        /// before each load.
        /// </summary>
        private IEnumerable<ChatItemModel> _chatItemList;

        public ChatPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            INavigationService navigationService,
            IMessagingHub messagingHub,
            IUserDialogs userDialogs,
            IGraphQLManager graphQLManager,
            IChatDataManager chatDataManager,
            IMessageDataManager messageDataManager,
            IUserLoginService userLoginService)
            : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _graphQLManager = graphQLManager;
            _chatDataManager = chatDataManager;
            _messageDataManager = messageDataManager;
            _userLoginService = userLoginService;
            _messagingHub = messagingHub;
            RotatePortait();

            // Each key here must match a case label in OnMessageReceived(string, object) exactly,
            // including its spelling. A key subscribed here but missing there would be ignored.
            _messagingHub.Subscribe(this, new List<string>{
                "ReloadChatPage",
                "RecievedSubscriptionChatPage",
                "RecievedSubscriptionEditedChatPage",
                "RecievedSubscriptionDeletedChatPage",
                "RecievedSubscriptionMessagePage"
            });

            // IsPullToRefreshEnabled is computed from IsBusy and raises no change notice itself.
            // It is therefore announced by hand after the load, once LoadChats has toggled IsBusy.
            RefreshPageCommand = new Command(async () =>
            { 
                await LoadChats();
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            });
            // The command parameter is the tapped row, which OpenChat and ShowChatOptions read
            // directly.
            OpenChatCommand = new Command<ChatItemModel>(async chatItemModel => { await OpenChat(chatItemModel); });
            ShowChatOptionCommand = new Command<ChatItemModel>(async chatItemModel => { await ShowChatOptions(chatItemModel); });
            AddChatCommand = new Command( async () => { await AddChat(); });
            SearchChatCommand = new Command( async () => { await SearchChat(); });
            DeleteSearchCommand = new Command(() => { DeleteSearchText(); });
        }

        #region Properties
        public ICommand RefreshPageCommand { get; set; }
        public ICommand OpenChatCommand { get; set; }
        public ICommand ShowChatOptionCommand { get; set; }
        public ICommand AddChatCommand { get; set; }
        public ICommand SearchChatCommand { get; set; }
        public ICommand DeleteSearchCommand { get; set; }
        /// <summary>
        /// Fixed name under which this view model is known to the messaging hub.
        /// </summary>
        public string SubscriberId => nameof(ChatPageViewModel);
        public string UserName => _userInfoManager.UserInfo.UserName;
        /// <summary>
        /// These three are null whenever App.RetailerInfo is null. Error reports then show "N/A",
        /// and search rows get null centre and retailer values.
        /// </summary>
        public string CentreGuid => App.RetailerInfo?.CentreGuid.ToString();
        public string CentreName => App.RetailerInfo?.CentreName.ToString();
        public string RetailerName => App.RetailerInfo?.RetailerName.ToString();
        public string Search
        {
            get => _search;
            set => SetProperty(ref _search, value);
        }
        public bool HasSearch
        {
            get => _hasSearch;
            set => SetProperty(ref _hasSearch, value);
        }
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }
        public List<ChatData> ChatList
        {
            get => _chatList;
            set => SetProperty(ref _chatList, value);
        }
        public List<ChatItemModel> ChatItems
        {
            get => _chatItems;
            set => SetProperty(ref _chatItems, value);
        }
        public List<ChatItemModel> SearchChatItems
        {
            get => _searchChatItems;
            set => SetProperty(ref _searchChatItems, value);
        }
        public IEnumerable<ChatItemModel> ChatItemList
        {
            get => _chatItemList;
            set => SetProperty(ref _chatItemList, value);
        }
        /// <summary>
        /// Bound to the list's pull-to-refresh switch. Because it is derived, every path that
        /// changes IsBusy or connectivity raises its name afterwards.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;
        #endregion

        #region Methods
        /// <summary>
        /// Coming back online triggers a full server reload. Going offline only refreshes the
        /// pull-to-refresh flag and leaves the current rows in place.
        /// </summary>
        public override async void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            if(isOnline) await LoadChats();
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        /// <summary>
        /// The work is posted to the main thread and a completed task is returned at once, so
        /// callers that await Initialize do not wait for the chats. The preference flag is written
        /// for other code to read. HasSearch is cleared so a later "ReloadChatPage" goes through
        /// ReloadChats rather than SearchChat.
        /// </summary>
        public override Task Initialize()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();
                Preferences.Set("IsCurrentChatPage", true);
                HasSearch = false;
                await LoadChats();
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            });
            return Task.CompletedTask;
        }
         
        /// <summary>
        /// Clears the displayed rows first so stale ones do not linger, then picks the cache or the
        /// server by IsNetworkOffline. Setting IsRefreshing false stops the pull-to-refresh
        /// spinner, since the busy state takes over from here.
        /// </summary>
        private async Task LoadChats()
        {
            IsRefreshing = false;
            ChatItemList = new List<ChatItemModel>();
            if (IsNetworkOffline)
            {
                await FillChatDataListFromCache();
            }
            else
            {
                await QueryAllChatData();
            }
        }

        /// <summary>
        /// Offline load. A null cache result leaves ChatItemList as the empty list LoadChats set.
        /// The one-second delay keeps IsBusy true for at least that long after cached rows are
        /// shown.
        /// </summary>
        private async Task FillChatDataListFromCache()
        {
            try
            {
                IsBusy = true;
                ClearErrors();
                List<ChatItemModel> chatItems = _chatDataManager.GetChatItemModelsFromCache();
                if (chatItems != null)
                {
                    FillOfflineMessageDataListFromCache(chatItems);
                    await Task.Delay(1000);
                }
            }
            catch (Exception e)
            {
                // Error reports carry the user's email, centre and retailer, each falling back to
                // "N/A". The same block appears in every catch below, followed by logging and
                // adding the message to the base error list.
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// An empty or null cached list shows nothing. With no unsent offline messages, the cached
        /// rows are shown in their cached order, which is the sorted order they had when saved.
        /// </summary>
        private void FillOfflineMessageDataListFromCache(List<ChatItemModel> chatItems)
        {
            List<MessageData> offlineMessages = _messageDataManager.GetOfflineSentMessageDataFromCache();
            if (chatItems != null && chatItems.Any() == true)
            {
                if (offlineMessages != null && offlineMessages.Any())
                {
                    InitializeOfflineChatItemList(chatItems, offlineMessages);
                }
                else
                {
                    ChatItemList = chatItems;
                }
            }
        }

        /// <summary>
        /// Rebuilds each cached row and overlays messages from the offline-sent cache that share
        /// its ChatId. Example: a cached row with Message "Hi" and one unsent text "Hello" becomes
        /// Message "Hello", Status "Not Sent", with Timestamp parsed from the unsent message. Rows
        /// with no unsent message keep their cached text and status, or fall back to "No messages
        /// yet" and "None". The result is assigned unsorted.
        /// </summary>
        private void InitializeOfflineChatItemList(List<ChatItemModel> chats, List<MessageData> offlineMessages)
        {
            List<ChatItemModel> chatItemsList = new List<ChatItemModel>();
            try
            {
                ClearErrors();
                if (chats != null && chats.Any() == true)
                {
                    foreach (ChatItemModel chat in chats)
                    {
                        var messages = offlineMessages.Where(x => x.ChatId == chat.ChatId).ToList();
                        // Only the first matching message decides the preview: an image gives
                        // "Image Content", otherwise its non-empty content is used. An empty
                        // string here makes the Message line below fall back to the cached text.
                        string message = messages != null && 
                            messages.Any() &&
                            messages.FirstOrDefault().MessageType == MessageUtils.MessageType.Image.ToString() ? "Image Content" :
                            messages != null && messages.Any() && !string.IsNullOrEmpty(messages.FirstOrDefault().Content)
                            ? messages.FirstOrDefault().Content : string.Empty;
                        ChatItemModel chatItem = new ChatItemModel
                        {
                            ChatId = chat.ChatId,
                            UserId = chat.UserId,
                            Email = chat.Email,
                            PhoneNumber = chat.PhoneNumber,
                            Title = chat.Title,
                            UserName = chat.UserName,
                            IsAdmin = chat.IsAdmin,
                            IsCreator = chat.IsCreator ?? false,
                            ChatType = chat.ChatType,
                            CentreGuid = !string.IsNullOrEmpty(chat.CentreGuid) ? chat.CentreGuid : string.Empty,
                            LastChange = chat.LastChange,
                            LastDeliveryReceipt = chat.LastDeliveryReceipt,
                            LastSeenReceipt = chat.LastSeenReceipt,
                            Created = chat.Created != null ? chat.Created : DateTime.Now.ToString(),
                            RetailerName = chat.RetailerName != null ? chat.RetailerName : string.Empty,
                            Message = !string.IsNullOrEmpty(message)
                            ? message : !string.IsNullOrEmpty(chat.Message) ? chat.Message : "No messages yet",
                            Status = messages != null && messages.Any()
                            ? "Not Sent" : !string.IsNullOrEmpty(chat.Status) ? chat.Status : "None",
                            Timestamp = messages != null && messages.Any()
                            ? DateTime.Parse(messages.FirstOrDefault().Timestamp) : chat.Timestamp
                        };
                        // An exception on any chat, such as an unparsable timestamp, skips the
                        // assignment below, so the page keeps the empty list from LoadChats.
                        chatItemsList.Add(chatItem);
                    }
                    ChatItemList = chatItemsList;
                }
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
        }

        /// <summary>
        /// On the online path ChatItemList is already sorted newest first, so this stores the 20
        /// most recent rows. The offline path reads them back through GetChatItemModelsFromCache.
        /// </summary>
        private void AddToChatItemModelsCache()
        {
            List<ChatItemModel> chatItems = ChatItemList.Take(20).ToList();
            _chatDataManager.SaveChatItemModelsToCache(chatItems);
        }

        /// <summary>
        /// Used by the subscription handlers. Unlike LoadChats it never reads the cache, so when
        /// offline it only clears the displayed rows and returns.
        /// </summary>
        private async Task RefreshChats()
        {
            IsRefreshing = false;
            ChatItemList = new List<ChatItemModel>();
            if (IsNetworkOffline) return;
            await QueryAllChatData();
        }

        /// <summary>
        /// A non-null payload is read as a single ChatData and appended as a new row without
        /// refetching. Missing receipt and creation times become the current time, and the row gets
        /// the "No messages yet" placeholder. With no Created value the Timestamp is now, which
        /// sorts the row to the top. A null payload falls back to a full LoadChats.
        /// </summary>
        private async Task ReloadChats(object data)
        {
            if (data != null)
            {
                ChatData chatData = data as ChatData;
                try
                {
                    _userDialogs.ShowLoading("Loading...");
                    ChatItemModel chatItem = new ChatItemModel
                    {
                        ChatId = chatData.ChatId,
                        UserId = chatData.UserId,
                        Email = chatData.Email,
                        PhoneNumber = chatData.PhoneNumber,
                        Title = chatData.Title,
                        UserName = chatData.UserName,
                        IsAdmin = chatData.IsAdmin,
                        IsCreator = chatData.IsCreator ?? false,
                        ChatType = chatData.ChatType,
                        CentreGuid = !string.IsNullOrEmpty(chatData.CentreGuid) ? chatData.CentreGuid : string.Empty,
                        LastChange = chatData.LastChange != null ? chatData.LastChange : DateTime.Now.ToString(),
                        LastDeliveryReceipt =
                            chatData.LastDeliveryReceipt != null ? chatData.LastDeliveryReceipt : DateTime.Now.ToString(),
                        LastSeenReceipt = chatData.LastSeenReceipt != null ? chatData.LastSeenReceipt : DateTime.Now.ToString(),
                        Created = chatData.Created != null ? chatData.Created : DateTime.Now.ToString(),
                        RetailerName = chatData.RetailerName != null ? chatData.RetailerName : string.Empty,
                        Message = "No messages yet",
                        Status = "None",
                        Timestamp = chatData.Created != null ? DateTime.Parse(chatData.Created) : DateTime.Now
                    };
                    // The add happens in place, so no change notice fires for ChatItems. The page
                    // updates because AddChatItemsToList reassigns ChatItemList, and the cache is
                    // then rewritten from that sorted view.
                    ChatItems.Add(chatItem);
                    AddChatItemsToList();
                    AddToChatItemModelsCache();
                }
                catch (Exception e)
                {
                    var infoParam = new InfoPopupDialogParam
                    {
                        UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                        CentreName = CentreName ?? "N/A",
                        RetailerName = RetailerName ?? "N/A"
                    };
                    LogError(e);
                    AddToErrorMessageList(infoParam, new[] { e.Message });
                }
                finally
                {
                    _userDialogs.HideLoading();
                }
            }
            else
            {
                await LoadChats();
            }
        }

        /// <summary>
        /// Acts only when the payload is an UpdateChatData, and the edit's content is not used: any
        /// match causes a full refetch. The try block wraps only the posting to the main thread;
        /// RefreshChats runs later, after this method has returned.
        /// </summary>
        public async Task ReloadEditedChats(object data)
        {
            try
            {
                ClearErrors();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (data != null)
                    {
                        UpdateChatData chatData = data as UpdateChatData;
                        if (chatData != null)
                        {
                            await RefreshChats();
                        }
                    }
                });
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
        }

        /// <summary>
        /// Same pattern as ReloadEditedChats, but it fires only for a DeleteChatData payload, which
        /// triggers a full refetch of all chats.
        /// </summary>
        public async Task ReloadDeletedChats(object data)
        {
            try
            {
                ClearErrors();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (data != null)
                    {
                        DeleteChatData chatData = data as DeleteChatData;
                        if (chatData != null)
                        {
                            await RefreshChats();
                        }
                    }
                });
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
        }

        /// <summary>
        /// Same pattern, fired by a ChatData payload. The new chat's details are ignored and the
        /// whole list is refetched.
        /// </summary>
        public async Task OnChatReceived(object data)
        {
            try
            {
                ClearErrors();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (data != null)
                    {
                        ChatData chatData = data as ChatData;
                        if (chatData != null)
                        {
                            await RefreshChats();
                        }
                    }
                });
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
        }

        /// <summary>
        /// Single-argument overload called by the dispatcher for message subscriptions. It
        /// refetches every chat so the preview and ordering of the affected row are rebuilt.
        /// </summary>
        public async Task OnMessageReceived(object data)
        {
            try
            {
                ClearErrors();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (data != null)
                    {
                        MessageData messageData = data as MessageData;
                        if (messageData != null)
                        {
                            await RefreshChats();
                        }
                    }
                });
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
        }

        /// <summary>
        /// Online load. IsBusy stays true across the chat query and all the per-chat message
        /// queries inside InitializeChatItemList. A response with null Chats changes nothing, so
        /// the page stays empty.
        /// </summary>
        private async Task QueryAllChatData()
        {
            try
            {
                IsBusy = true;
                ClearErrors();
                var chatsData = await _graphQLManager.QueryAllChatData();
                if (chatsData.Chats != null)
                {
                    ChatList = chatsData.Chats;
                    // Authorization failures from the per-chat message queries are caught inside
                    // InitializeChatItemList, not by the catch below.
                    await InitializeChatItemList();
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Issues one awaited message query per chat, one after another, so N chats cost N+1 server
        /// round trips. Any failure part way leaves ChatItems and the display unchanged, because
        /// the assignments come after the loop.
        /// </summary>
        private async Task InitializeChatItemList()
        {
            List<ChatItemModel> chatItemsList = new List<ChatItemModel>();
            try
            {
                ClearErrors();
                if (ChatList != null && ChatList.Count > 0)
                {
                    foreach (ChatData chat in ChatList)
                    {
                        var messages = await QueryEarlierMessageData(chat.ChatId);
                        // Preview rule, as in the offline path: the first returned message gives
                        // "Image Content" for images or its text, and anything else yields an
                        // empty string. The empty case turns into "No messages yet", the text
                        // DeleteChat checks for.
                        string message = messages != null && 
                            messages.Any() && messages.FirstOrDefault().MessageType == MessageUtils.MessageType.Image.ToString() ? "Image Content" :
                            messages != null && messages.Any() && !string.IsNullOrEmpty(messages.FirstOrDefault().Content)
                            ? messages.FirstOrDefault().Content : string.Empty;
                        ChatItemModel chatItem = new ChatItemModel
                        {
                            ChatId = chat.ChatId,
                            UserId = chat.UserId,
                            Email = chat.Email,
                            PhoneNumber = chat.PhoneNumber,
                            Title = chat.Title,
                            UserName = chat.UserName,
                            IsAdmin = chat.IsAdmin,
                            IsCreator = chat.IsCreator ?? false,
                            ChatType = chat.ChatType,
                            CentreGuid = !string.IsNullOrEmpty(chat.CentreGuid) ? chat.CentreGuid : string.Empty,
                            LastChange = chat.LastChange,
                            LastDeliveryReceipt = chat.LastDeliveryReceipt,
                            LastSeenReceipt = chat.LastSeenReceipt,
                            Created = chat.Created != null ? chat.Created : DateTime.Now.ToString(),
                            RetailerName = chat.RetailerName != null ? chat.RetailerName : string.Empty,
                            Message = !string.IsNullOrEmpty(message) ? message : "No messages yet",
                            Status = messages != null && messages.Any() ? messages.FirstOrDefault().Status : "None",
                            Timestamp = messages != null && messages.Any()
                            ? messages.FirstOrDefault().Date : chat.LastChange != null ? DateTime.Parse(chat.LastChange)
                                : chat.LastSeenReceipt != null ? DateTime.Parse(chat.LastSeenReceipt)
                                : chat.LastDeliveryReceipt != null ? DateTime.Parse(chat.LastDeliveryReceipt)
                                : chat.Created != null ? DateTime.Parse(chat.Created) : DateTime.Now
                        };
                        chatItemsList.Add(chatItem);
                    }
                    // The order matters: ChatItems must be set before it is sorted into
                    // ChatItemList, and the cache step reads ChatItemList.
                    ChatItems = chatItemsList;
                    AddChatItemsToList();
                    AddToChatItemModelsCache();
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
        }
 
        /// <summary>
        /// A null or empty ChatItems leaves the display as it is. OrderByDescending is deferred, so
        /// ChatItemList re-sorts ChatItems each time it is enumerated and picks up later in-place
        /// additions.
        /// </summary>
        private void AddChatItemsToList()
        {
            if (ChatItems != null && ChatItems.Count > 0)
            {
                ChatItemList = ChatItems.OrderByDescending(c => c.Timestamp);
            }
        }

        /// <summary>
        /// Same as AddChatItemsToList, but for search hits. No hits means the current display is
        /// kept.
        /// </summary>
        private void AddSearchChatItemsToList()
        {
            if (SearchChatItems != null && SearchChatItems.Count > 0)
            {
                ChatItemList = SearchChatItems.OrderByDescending(c => c.Timestamp);
            }
        }

        /// <summary>
        /// Fetches the chat's messages before the current UTC instant, sent as an ISO 8601
        /// round-trip string. Messages with no FromUserId are skipped, and the server's order is
        /// kept, so callers treat element 0 as the preview. Authorization errors are rethrown for
        /// the caller's logout path; other errors are logged and whatever was collected so far is
        /// returned.
        /// </summary>
        private async Task<List<MessageItemModel>> QueryEarlierMessageData(string chatId)
        {
            List<MessageItemModel> messagelist = new List<MessageItemModel>();
            try
            {
                ClearErrors();
                var fetchMessages = await _graphQLManager.QueryEarlierMessageData(chatId, DateTime.UtcNow.ToString("o"), string.Empty);
                if (fetchMessages != null)
                {
                    var earlierMessages = fetchMessages.Messages;
                    if (earlierMessages.Count > 0)
                    {
                        foreach (var earlierMessage in earlierMessages)
                        {
                            if (earlierMessage != null && !string.IsNullOrEmpty(earlierMessage.FromUserId))
                            {
                                MessageItemModel messageItem = new MessageItemModel
                                {
                                    ChatId = earlierMessage.ChatId,
                                    Date = Convert.ToDateTime(earlierMessage.Timestamp),
                                    FromUserId = earlierMessage.FromUserId,
                                    FromAdmin = earlierMessage.FromAdmin,
                                    Content = earlierMessage.Content,
                                    MessageType = earlierMessage.MessageType,
                                    Sent = earlierMessage.Sent,
                                    Delivered = earlierMessage.Delivered,
                                    Seen = earlierMessage.Seen,
                                    Owner = earlierMessage.FromAdmin ? "Admin" : earlierMessage.FromUserId != UserName ? "Other User" : "Me",
                                    HasImage = earlierMessage.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                                    HasVideo = earlierMessage.MessageType.Equals(MessageUtils.MessageType.Video.ToString()),
                                    HasAttachment = earlierMessage.MessageType.Equals(MessageUtils.MessageType.Attachment.ToString())
                                };
                                messagelist.Add(messageItem);
                            }
                        }
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                throw;
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
            return messagelist;
        }

        private async Task AddChat()
        {
            // Only navigates. Any row for a created chat reaches this page later through the hub.
            await _navigationService.PushToCreateChatPage();
        }

        /// <summary>
        /// An empty Search gives a toast and leaves HasSearch as it was. A non-empty one sets
        /// HasSearch before querying, so it stays true even with no hits, and later
        /// "ReloadChatPage" messages re-run this search. HideLoading in finally also runs on the
        /// empty-text path, where no loading dialog was shown.
        /// </summary>
        private async Task SearchChat()
        {
            List<ChatItemModel> chatItemsList = new List<ChatItemModel>();
            try
            {
                if (!string.IsNullOrEmpty(Search))
                {
                    HasSearch = true;
                    _userDialogs.ShowLoading("Searching...");
                    List<SearchMessageData> searchMessages = await _graphQLManager.QuerySearchMessageData(Search);
                    if (searchMessages.Count > 0)
                    {
                        foreach (var searchMessage in searchMessages)
                        {
                            // Hits become rows with blank user and receipt fields and carry
                            // MessageId and the matched text. IsCreator and IsAdmin are false, so
                            // ShowChatOptions on a hit only shows the no-access toast.
                            ChatItemModel chatItem = new ChatItemModel
                            {
                                ChatId = searchMessage.ChatId,
                                UserId = string.Empty,
                                Email = string.Empty,
                                PhoneNumber = string.Empty,
                                Title = searchMessage.Title,
                                UserName = string.Empty,
                                IsAdmin = false,
                                IsCreator = false,
                                ChatType = searchMessage.ChatType,
                                CentreGuid = CentreGuid,
                                LastChange = string.Empty,
                                LastDeliveryReceipt = string.Empty,
                                LastSeenReceipt = string.Empty,
                                Created = string.Empty,
                                RetailerName = RetailerName,
                                Message = searchMessage.Content,
                                MessageId = searchMessage.MessageId,
                                Status = string.Empty,
                                Timestamp = searchMessage.TimeStamp
                            };
                            chatItemsList.Add(chatItem);
                        }
                        SearchChatItems = chatItemsList;
                        AddSearchChatItemsToList();
                    }
                    else
                    {
                        _userDialogs.Toast("No message exist with your search text. Try again!");
                    }
                }
                else
                {
                    _userDialogs.Toast("Enter a message you want to search.");
                }
            }
            catch (Exception e)
            {
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                LogError(e);
                AddToErrorMessageList(infoParam, new[] { e.Message });
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Works only while there is search text. It restores the sorted full list, but an empty
        /// ChatItems leaves the search rows in view, because AddChatItemsToList skips empty input.
        /// </summary>
        private void DeleteSearchText()
        {
            if (!string.IsNullOrEmpty(Search))
            {
                Search = string.Empty;
                HasSearch = false;
                AddChatItemsToList();
            }
        }

        /// <summary>
        /// MessageId is filled only on rows built by SearchChat; other rows pass the model's
        /// default. HasSearch is passed along with the row's timestamp to the message page.
        /// </summary>
        private async Task OpenChat(ChatItemModel chatItemModel)
        {
            IsBusy = true;
            MessagePageParam param = new MessagePageParam
            {
                ChatId = chatItemModel.ChatId,
                MessageId = chatItemModel.MessageId,
                ChatTitle = chatItemModel.Title,
                ChatType = chatItemModel.ChatType,
                TimeStamp = chatItemModel.Timestamp,
                HasSearch = HasSearch,
            };
            await _navigationService.PushToMessagePage(param);
            IsBusy = false;
        }

        /// <summary>
        /// The menu needs a non-null IsCreator plus either creator or admin rights. Example:
        /// IsCreator false and IsAdmin true shows the menu, while search rows (both false) get the
        /// toast. Choosing Cancel or dismissing the sheet matches no case, so nothing happens.
        /// </summary>
        private async Task ShowChatOptions(ChatItemModel chatItemModel)
        {
            if (chatItemModel.IsCreator.HasValue && (chatItemModel.IsCreator == true || chatItemModel.IsAdmin))
            {
                string actionSheet = await _userDialogs.ActionSheetAsync("Choose action:", "Cancel", null, null, "Open", "Edit", "Delete");
                switch (actionSheet)
                {
                    case "Open":
                        await OpenChat(chatItemModel);
                        break;
                    case "Edit":
                        await EditChat(chatItemModel);
                        break;
                    case "Delete":
                        await DeleteChat(chatItemModel);
                        break;
                }
            }
            else
            {
                _userDialogs.Toast("You don't have access to edit/delete this chat.");
            }
        }

        /// <summary>
        /// Repeats the permission check from ShowChatOptions. The prompt uses the static
        /// UserDialogs.Instance rather than the injected _userDialogs, and a cancelled or empty
        /// entry does nothing. On success the whole list is reloaded so the new title appears in
        /// its sorted place.
        /// </summary>
        private async Task EditChat(ChatItemModel chatItemModel)
        {
            if (chatItemModel.IsCreator.HasValue && (chatItemModel.IsCreator == true || chatItemModel.IsAdmin))
            {
                PromptResult result = await UserDialogs.Instance.PromptAsync("Enter new chat title:", chatItemModel.Title);
                if (result != null && result.Ok && !string.IsNullOrEmpty(result.Text.ToString()))
                {
                    string chatName = result.Text.ToString();
                    try
                    {
                        _userDialogs.ShowLoading("Updating...");
                        ClearErrors();
                        UpdateChatData updatedChatData = await _graphQLManager.EditChatData(chatItemModel.ChatId, chatName);
                        if (updatedChatData != null)
                        {
                            // The loading dialog is hidden before each toast, and again in
                            // finally, so every path ends with it closed.
                            _userDialogs.HideLoading();
                            _userDialogs.Toast("Successfully updated the chat.");
                            await LoadChats();
                        }
                        else
                        {
                            _userDialogs.HideLoading();
                            _userDialogs.Toast("Something went wrong while updating the chat.");
                        }
                    }
                    catch (UnAuthorizedException)
                    {
                        await ShowAuthenticationPage();
                    }
                    catch (Exception e)
                    {
                        var infoParam = new InfoPopupDialogParam
                        {
                            UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                            CentreName = CentreName ?? "N/A",
                            RetailerName = RetailerName ?? "N/A"
                        };
                        LogError(e);
                        AddToErrorMessageList(infoParam, new[] { e.Message });
                    }
                    finally
                    {
                        _userDialogs.HideLoading();
                    }
                }
            }
            else
            {
                _userDialogs.Toast("You don't have access to edit this chat.");
            }
        }

        /// <summary>
        /// Beyond the rights check, the row's preview must contain "No messages yet". Only chats
        /// with no previewed message can be deleted, and an offline row showing an unsent message
        /// fails. The test is a substring match on the displayed text.
        /// </summary>
        private async Task DeleteChat(ChatItemModel chatItemModel)
        {
            if (chatItemModel.IsCreator.HasValue && chatItemModel.Message.Contains("No messages yet") && (chatItemModel.IsCreator == true || chatItemModel.IsAdmin))
            {
                try
                {
                    _userDialogs.ShowLoading("Deleting...");
                    ClearErrors();
                    DeleteChatData deleteChatData = await _graphQLManager.DeleteChatData(chatItemModel.ChatId);
                    if (deleteChatData != null)
                    {
                        _userDialogs.HideLoading();
                        _userDialogs.Toast("Successfully deleted the chat.");
                        await LoadChats();
                    }
                    else
                    {
                        _userDialogs.HideLoading();
                        _userDialogs.Toast("Something went wrong while deleting the chat.");
                    }
                }
                catch (UnAuthorizedException)
                {
                    await ShowAuthenticationPage();
                }
                catch (Exception e)
                {
                    var infoParam = new InfoPopupDialogParam
                    {
                        UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                        CentreName = CentreName ?? "N/A",
                        RetailerName = RetailerName ?? "N/A"
                    };
                    LogError(e);
                    AddToErrorMessageList(infoParam, new[] { e.Message });
                }
                finally
                {
                    _userDialogs.HideLoading();
                }
            }
            else 
            {
                _userDialogs.Toast("You don't have access to delete this chat."); 
            }
        }

        /// <summary>
        /// Shows the unauthenticated alert and waits for it to close before the base logout runs
        /// with the login service.
        /// </summary>
        private async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
            await ProcessUserLogout(_userLoginService);
        }

        /// <summary>
        /// Hub entry point. "ReloadChatPage" during a search re-runs the search with the current
        /// text and ignores the payload; otherwise the payload goes to ReloadChats. Unknown keys
        /// fall through with no effect.
        /// </summary>
        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            switch (messageKey)
            {
                case "ReloadChatPage":
                    if (HasSearch)
                    {
                        await SearchChat();
                    }
                    else
                    {
                        await ReloadChats(parameter);
                    }
                    break;
                case "RecievedSubscriptionChatPage":
                    await OnChatReceived(parameter);
                    break;
                case "RecievedSubscriptionEditedChatPage":
                    await ReloadEditedChats(parameter);
                    break;
                case "RecievedSubscriptionDeletedChatPage":
                    await ReloadDeletedChats(parameter);
                    break;
                case "RecievedSubscriptionMessagePage":
                    // The argument's static type is object, which has no implicit conversion to
                    // string, so this resolves to the single-argument overload rather than back to
                    // this dispatcher.
                    await OnMessageReceived(parameter);
                    break;
            }
        }
        #endregion
    }
}

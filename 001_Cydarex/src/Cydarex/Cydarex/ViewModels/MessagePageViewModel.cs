/*
 * Runs one chat conversation screen: it loads the chat's members and message history from the
 * GraphQL manager when online, or from the local message cache when offline, and keeps the list
 * bound to the page sorted by date. Each incoming MessageData becomes a MessageItemModel with a
 * display owner, media flags and, for images, a picture downloaded through the media webservice.
 * Outgoing text and picked media go through SendMessage, which uploads media and sends online, or
 * queues the message in the offline cache so the next online LoadProperties can send it. Live
 * messages arrive through the messaging hub and are marked seen on the server. Server calls catch
 * UnAuthorizedException to prompt for login and log other exceptions into the error list instead
 * of rethrowing.
 */
using Amazon.Runtime.SharedInterfaces;
using GraphQL;
using Newtonsoft.Json;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Infrastructure;
using Cydarex.Managers;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using Cydarex.Views.Controls;
using Cydarex.Webservice;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static Cydarex.Utitlities.HelperMethodsUtil;
using static Cydarex.Utitlities.MessageUtils;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Serves three roles for the page: IInitializable receives the chat to open through
    /// InitializeWithParam, IMessageSubscriber receives hub broadcasts through
    /// OnMessageReceived(string, object), and IHasListViewModel exposes View so the view model can
    /// scroll the page's list. View is not assigned in this class, yet ScrollToItem reads
    /// View.ListView on every list change, so the page must set View before any message is added.
    /// </summary>
    public class MessagePageViewModel : PageViewModelBase, IInitializable<MessagePageParam>, IHasListViewModel, IMessageSubscriber
    {
        /// <summary>
        /// Services passed in through the constructor. They are readonly and stay the same for the
        /// life of the page; every server, cache, dialog and navigation call in this class goes
        /// through one of them.
        /// </summary>
        private readonly IStaffCardMediaManager _staffCardMediaManager;
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly Acr.UserDialogs.IUserDialogs _userDialogs;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IMessageDataManager _messageDataManager;
        private readonly IMediaApiWebservice _mediaApiWebservice;
        private readonly IUserLoginService _userLoginService;
        private readonly IMessagingHub _messagingHub;
        private readonly IAudioService _audioService;

        /// <summary>
        /// Time of the message a search result points at. FetchEarlierMessages reads it only when
        /// HasSearch is true, to choose where the first page of history starts.
        /// </summary>
        private DateTime _timestamp;
        private bool _hasSearch;
        /// <summary>
        /// Chat whose messages this page shows. Cached, queued and live messages are all filtered
        /// against it, and InitializeWithParam starts loading only when it is non-empty.
        /// </summary>
        private string _chatId; 
        /// <summary>
        /// Id of the message to scroll to when the page was opened from a search.
        /// InitializeMessageList uses it together with HasSearch.
        /// </summary>
        private string _messageId; 
        private string _nextToken;
        private string _queryTimestamp; 
        private string _messageTitle;
        /// <summary>
        /// Chat members from QueryChatDetailsData, used to turn a FromUserId into a display name.
        /// It stays null until the first online load succeeds, so offline loads before that fall
        /// back to the generic owner labels.
        /// </summary>
        private List<ChatUserModel> _chatUsers;
        /// <summary>
        /// Bound message sequence. After InitializeMessageList it holds a deferred OrderBy over
        /// NewMessageList, so every enumeration re-sorts that list. It is replaced, never mutated,
        /// so the binding sees a new value on each change.
        /// </summary>
        private IEnumerable<MessageItemModel> _messageList;
        private MessagesData _fetchMessages;
        /// <summary>
        /// Paging cursor for older history: chat id, query time and the server's next token. It is
        /// null once the server reports that no further page exists.
        /// </summary>
        private MessageRequestModel _messageRequestModel; 
        private string _messageContent;
        /// <summary>
        /// Working copy that AddMessageToList rebuilds from MessageList before each add.
        /// UpdateRepliedMessageInList sorts it again to refresh the list.
        /// </summary>
        private List<MessageItemModel> _newMessageList = new List<MessageItemModel>();
        private List<MessageItemModel> _searchMessageList = new List<MessageItemModel>();
        private ImageSource _image;
        private string _mediaPath;
        private string _videoPath;
        private string _filePath;
        private string _mediaName;
        /// <summary>
        /// Set by the using statements in the picker methods while a picked file is copied into the
        /// cache directory. The using disposes it afterward, so later reads get a closed stream.
        /// </summary>
        private FileStream _fileStream;
        /// <summary>
        /// Heights of the three preview rows in the compose area: row one for video, row two for
        /// the image preview, row three for an attachment. RemoveMediaView sets all three back to
        /// zero.
        /// </summary>
        private GridLength _rowOneDefinition;
        private GridLength _rowTwoDefinition;
        private GridLength _rowThreeDefinition;
        /// <summary>
        /// True while a picked image, video or attachment is staged. With it set, SendMessage
        /// accepts an empty text box.
        /// </summary>
        private bool _hasMediaContent;
        /// <summary>
        /// Set by QueryEarlierMessageData from whether the server returned a next token.
        /// ViewPreviousMessages fetches nothing while it is false.
        /// </summary>
        private bool _hasPreviousMessages;
        private bool _isRefreshing;
        /// <summary>
        /// True only when the chat type passed at initialization is exactly "All".
        /// </summary>
        private bool _isTwoWay;

        public MessagePageViewModel(IOrientationHandler orientationHandler,
            IStaffCardMediaManager staffCardMediaManager,
            IUserInfoManager userInfoManager,
            IMessagingHub messagingHub,
            INavigationService navigationService, 
            Acr.UserDialogs.IUserDialogs userDialogs,
            IGraphQLManager graphQLManager,
            IMessageDataManager messageDataManager,
            IMediaApiWebservice mediaApiWebservice, 
            IUserLoginService userLoginService,
            IAudioService audioService) : base(navigationService, orientationHandler)
        {
            _staffCardMediaManager = staffCardMediaManager;
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _graphQLManager = graphQLManager;
            _messageDataManager = messageDataManager;
            _mediaApiWebservice = mediaApiWebservice;
            _userLoginService = userLoginService;
            _audioService = audioService;
            _messagingHub = messagingHub;

            RotatePortait();
            // The subscription key must match the string compared in OnMessageReceived(string,
            // object), spelling included, or no hub message reaches this page.
            messagingHub.Subscribe(this, "RecievedSubscriptionMessagePage");

            // Each command runs an async method from an async lambda that nothing awaits. Errors
            // are therefore handled only where the target methods catch them, and a second tap can
            // start a second run before the first one finishes.
            NavigateBackCommand = new Command(async () => { await NavigateBack(); });
            // LoadProperties itself resets MessageList to a new empty list before it reloads, so a
            // refresh rebuilds the list from scratch.
            RefreshPageCommand = new Command(async () => { MessageList.ToList().Clear(); await LoadProperties(); });
            AddFileCommand = new Command(async () => { await ChooseFile(); });
            SendCommand = new Command(async () => { await SendMessage(); });
            ViewPreviousMessagesCommand = new Command(async () => { await ViewPreviousMessages(); });
            RemoveImageCommand = new Command(() => { RemoveImage(); });
            RemoveVideoCommand = new Command(() => { RemoveVideo(); });
            RemoveAttachmentCommand = new Command(() => { RemoveAttachment(); });
            ViewImageContentCommand = new Command<MessageItemModel>(async (messageItemModel) => { await ViewImageContent(messageItemModel); });
            ViewVideoContentCommand = new Command<MessageItemModel>(async (messageItemModel) => { await ViewVideoContent(messageItemModel); });
            ViewAttachmentContentCommand = new Command<MessageItemModel>(async (messageItemModel) => { await ViewAttachmentContent(messageItemModel); });
            // Passes the chat, message and chosen option from the tapped question to
            // SendQuestionReply. The MessageData that SendQuestionReply returns is discarded here.
            SelectOptionCommand = new Command<SelectedQuestionOption>(async (option) => { await SendQuestionReply(option.ChatId, option.MessageId, option.SelectedOption); });
        }

        public ICommand SelectOptionCommand { get; set; }
        public ICommand NavigateBackCommand { get; set; }
        public ICommand RefreshPageCommand { get; set; }
        public ICommand AddFileCommand { get; set; }
        public ICommand SendCommand { get; set; }
        public ICommand ViewPreviousMessagesCommand { get; set; }
        public ICommand RemoveImageCommand { get; set; }
        public ICommand RemoveVideoCommand { get; set; }
        public ICommand RemoveImageListCommand { get; set; }
        public ICommand RemoveAttachmentCommand { get; set; }
        public ICommand ViewImageContentCommand { get; set; }
        public ICommand ViewVideoContentCommand { get; set; }
        public ICommand ViewAttachmentContentCommand { get; set; }
        /// <summary>
        /// Fixed identifier this view model reports as an IMessageSubscriber.
        /// </summary>
        public string SubscriberId => "MessagePageViewModel";
        /// <summary>
        /// The current user's name doubles as their user id. It is compared with FromUserId
        /// everywhere to tell the user's own messages from everyone else's.
        /// </summary>
        public string UserName => _userInfoManager.UserInfo.UserName;
        /// <summary>
        /// Null when App.RetailerInfo is null. The error handlers substitute "N/A" for this and for
        /// RetailerName.
        /// </summary>
        public string CentreName { get => App.RetailerInfo?.CentreName.ToString(); }
        public string RetailerName { get => App.RetailerInfo?.RetailerName.ToString(); }
        public DateTime Timestamp { get => _timestamp; set => SetProperty(ref _timestamp, value); }
        public bool HasSearch { get => _hasSearch; set => SetProperty(ref _hasSearch, value); }
        public string ChatId { get => _chatId; set => SetProperty(ref _chatId, value); }
        public string MessageId { get => _messageId; set => SetProperty(ref _messageId, value); }
        public string NextToken { get => _nextToken; set => SetProperty(ref _nextToken, value); }
        public string QueryTimestamp { get => _queryTimestamp; set => SetProperty(ref _queryTimestamp, value); }
        public string MessageTitle { get => _messageTitle; set => SetProperty(ref _messageTitle, value); }
        public List<ChatUserModel> ChatUsers { get => _chatUsers; set => SetProperty(ref _chatUsers, value); }
        public IEnumerable<MessageItemModel> MessageList { get => _messageList; set => SetProperty(ref _messageList, value); }
        public List<MessageItemModel> NewMessageList { get => _newMessageList; set => SetProperty(ref _newMessageList, value); }
        public List<MessageItemModel> SearchMessageList { get => _searchMessageList; set => SetProperty(ref _searchMessageList, value); }
        public MessagesData FetchMessages { get => _fetchMessages; set => SetProperty(ref _fetchMessages, value); }
        public MessageRequestModel MessageRequestModel { get => _messageRequestModel; set => SetProperty(ref _messageRequestModel, value); }
        public string MessageContent { get => _messageContent; set => SetProperty(ref _messageContent, value); }
        public ImageSource Image { get => _image; set => SetProperty(ref _image, value); }
        public string MediaPath { get => _mediaPath; set => SetProperty(ref _mediaPath, value); }
        public string VideoPath { get => _videoPath; set => SetProperty(ref _videoPath, value); }
        public string FilePath { get => _filePath; set => SetProperty(ref _filePath, value); }
        public string MediaName { get => _mediaName; set => SetProperty(ref _mediaName, value); }
        public FileStream FileStream { get => _fileStream; set => SetProperty(ref _fileStream, value); }
        public GridLength RowOneDefinition { get => _rowOneDefinition; set => SetProperty(ref _rowOneDefinition, value); }
        public GridLength RowTwoDefinition { get => _rowTwoDefinition; set => SetProperty(ref _rowTwoDefinition, value); }
        public GridLength RowThreeDefinition { get => _rowThreeDefinition; set => SetProperty(ref _rowThreeDefinition, value); }
        public bool HasMediaContent { get => _hasMediaContent; set => SetProperty(ref _hasMediaContent, value); }
        public bool HasPreviousMessages { get => _hasPreviousMessages; set => SetProperty(ref _hasPreviousMessages, value); }
        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }
        public bool IsTwoWay { get => _isTwoWay; set => SetProperty(ref _isTwoWay, value); }
        /// <summary>
        /// Computed, so nothing is raised when IsBusy or MessageList changes on their own.
        /// LoadProperties raises this property by hand around loading. Controls are hidden while
        /// busy or when ModelExtensions reports a staff card approval message in the list.
        /// </summary>
        public bool ShowMessagingControls { get => !IsBusy && !ModelExtensions.IsMessageListHasStaffCardApproval(MessageList); }
        /// <summary>
        /// Also computed. OnConnectivityStateChanged and LoadProperties raise it by hand, because
        /// it depends on both IsBusy and IsNetworkOffline.
        /// </summary>
        public bool IsPullToRefreshEnabled { get => !IsBusy && !IsNetworkOffline; }
        public IHasListView View { get; set; }

        /// <summary>
        /// Async void override, so the caller does not wait for the reload. The base handler runs
        /// first, before LoadProperties reads IsNetworkOffline. Coming back online reloads the
        /// page, and that reload also sends any messages queued while offline.
        /// </summary>
        public async override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            if (isOnline) await LoadProperties();
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        /// <summary>
        /// param must not be null in spite of its default, because its fields are read directly.
        /// The method returns a completed task at once, and loading runs later on the main thread,
        /// so callers do not wait for the messages.
        /// </summary>
        public Task InitializeWithParam(MessagePageParam param = null)
        {
            ChatId = param.ChatId;
            MessageId = param.MessageId;
            MessageTitle = param.ChatTitle;
            // Uses a case-sensitive match: "All" gives true, while null, an empty string, "all" or
            // any other chat type gives false.
            IsTwoWay = string.IsNullOrEmpty(param.ChatType) || !param.ChatType.Equals("All") ? false : true;
            Timestamp = param.TimeStamp;
            HasSearch = param.HasSearch;
            // With no chat id there is nothing to query, so the page stays empty and no load is
            // scheduled.
            if (!string.IsNullOrEmpty(ChatId))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LoadProperties();
                });
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles one live message from the hub. Anything that is not a MessageData for the
        /// current chat is ignored. Messages whose FromUserId equals UserName are also skipped,
        /// because SendMessageData adds the user's own sends locally. Exceptions thrown inside the
        /// main-thread callback happen after this try has exited, so these catch blocks do not
        /// handle them.
        /// </summary>
        public async Task OnMessageReceived(object data)
        {
            try
            {
                this.ClearErrors();   
                if (data != null)
                {
                    var messageData = data as MessageData;
                    if (messageData != null)
                    {
                        if (messageData.ChatId == ChatId)
                        {
                            // The image is downloaded before switching to the main thread, so the
                            // UI callback only builds the item and adds it.
                            var image = messageData.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(messageData.Content) : null;
                            Device.BeginInvokeOnMainThread( async () =>
                            {
                                if (messageData.FromUserId != UserName)
                                {
                                    _audioService.PlayRingtone();
                                    // Owner resolution, in order: a matching chat member's
                                    // UserName; otherwise "Admin" when FromAdmin is set; otherwise
                                    // "ChatBot" for the bot; otherwise "Other User". There is no
                                    // "Me" branch because the user's own messages never reach this
                                    // point.
                                    var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == messageData.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == messageData.FromUserId).UserName : messageData.FromAdmin ? "Admin" : messageData.FromUserId == "ChatBot" ? messageData.FromUserId : "Other User";
                                    // An unseen message is shown as seen at once and then reported
                                    // to the server. A message already seen is added as it is, and
                                    // that item is built without Options, Replied or Reply.
                                    if (!messageData.Seen)
                                    {
                                        // Video and PDF detection looks at the content text: any
                                        // content containing ".mp4" or ".mov" counts as video, and
                                        // ".pdf" counts as an attachment. Image detection uses
                                        // MessageType instead. For example, content ending in
                                        // "clip.mov" sets VideoLink and HasVideo, while PdfLink
                                        // stays empty.
                                        MessageItemModel messageItem = new MessageItemModel()
                                        {
                                            ChatId = messageData.ChatId,
                                            Date = Convert.ToDateTime(messageData.Timestamp),
                                            FromUserId = messageData.FromUserId,
                                            FromAdmin = messageData.FromUserId != UserName,
                                            Content = messageData.Content,
                                            MessageType = messageData.MessageType,
                                            Sent = messageData.Sent,
                                            Delivered = messageData.Delivered,
                                            Seen = true,
                                            MessageId = messageData.MessageId,
                                            Owner = owner,
                                            Image = image,
                                            VideoLink = messageData.Content.Contains(".mp4") || messageData.Content.Contains(".mov") ? messageData.Content : string.Empty,
                                            PdfLink = messageData.Content.Contains(".pdf") ? messageData.Content : string.Empty,
                                            HasImage = messageData.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                                            HasVideo = messageData.Content.Contains(".mp4") || messageData.Content.Contains(".mov"),
                                            HasAttachment = messageData.Content.Contains(".pdf"),
                                            Options = messageData.Options,
                                            Replied = messageData.Replied,
                                            Reply = messageData.Reply
                                        };
                                        // The item is added before the server status call, so the
                                        // message appears even if marking it seen fails.
                                        AddMessageToList(messageItem);
                                        await OnMessageReceivedUpdateOtherUserMessage(messageData);
                                    }
                                    else
                                    {
                                        MessageItemModel messageItem = new MessageItemModel()
                                        {
                                            ChatId = messageData.ChatId,
                                            Date = Convert.ToDateTime(messageData.Timestamp),
                                            FromUserId = messageData.FromUserId,
                                            FromAdmin = messageData.FromUserId != UserName,
                                            Content = messageData.Content,
                                            MessageType = messageData.MessageType,
                                            Sent = messageData.Sent,
                                            Delivered = messageData.Delivered,
                                            Seen = messageData.Seen,
                                            MessageId = messageData.MessageId,
                                            Owner = owner,
                                            Image = image,
                                            VideoLink = messageData.Content.Contains(".mp4") || messageData.Content.Contains(".mov") ? messageData.Content : string.Empty,
                                            PdfLink = messageData.Content.Contains(".pdf") ? messageData.Content : string.Empty,
                                            HasImage = messageData.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                                            HasVideo = messageData.Content.Contains(".mp4") || messageData.Content.Contains(".mov"),
                                            HasAttachment = messageData.Content.Contains(".pdf")
                                        };
                                        AddMessageToList(messageItem);
                                    }
                                }
                            });
                        }
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                // An expired or rejected session ends in the login prompt and logout instead of an
                // error entry.
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                // Other failures are logged and shown through the error list. User, centre and
                // retailer details fall back to "N/A" when they are missing.
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
        }

        // OnMessageReceivedUpdateOtherUserMessage
        private async Task OnMessageReceivedUpdateOtherUserMessage(MessageData message)
        {
            try
            {
                this.ClearErrors();
                var messageItem = await SetOtherUserMessageStatusToSeen(message);
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
        }

        // UpdateUserSentMessageToDelivered
        private async Task UpdateUserSentMessageToDelivered(MessageData message)
        {
            try
            {
                this.ClearErrors();
                var messageItem = await SetUserMessageStatusToDelivered(message);
                AddMessageToList(messageItem);
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
        }

        #region GraphQLCalls 
        // QueryChatDetailsData
        private async Task<List<ChatUserModel>> QueryChatDetailsData(string chatId)
        {
            List<ChatUserModel> chatUsers = new List<ChatUserModel>();
            try
            {
                this.ClearErrors();
                var chats = await _graphQLManager.QueryChatDetailsData(chatId);
                if (chats != null)
                {
                    foreach (var chat in chats.Chats)
                    {
                        ChatUserModel chatUser = new ChatUserModel()
                        {
                            ChatId = chat.ChatId,
                            UserId = chat.UserId,
                            Email = chat.Email,
                            PhoneNumber = chat.PhoneNumber,
                            Title = chat.Title,
                            IsAdmin = chat.IsAdmin,
                            UserName = chat.UserName,
                            Created = chat.Created,
                            ChatType = chat.ChatType,
                            LastDeliveryReceipt = chat.LastDeliveryReceipt
                        };
                        chatUsers.Add(chatUser);
                    }
                    ChatUsers = chatUsers;
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            return chatUsers;
        }

        // LoadProperties
        private async Task LoadProperties()
        {
            IsRefreshing = false;
            MessageList = new List<MessageItemModel>();
            // The "IsCurrentMessagePage" preference stays true while this page is open.
            // NavigateBack sets it back to false.
            Preferences.Set("IsCurrentMessagePage", true);
            HasPreviousMessages = false;
            // IsBusy also stops QueryEarlierMessageData from showing its own loading dialog during
            // this first fetch.
            IsBusy = true; OnPropertyChanged(nameof(ShowMessagingControls));
            if (IsNetworkOffline)
            {
                FillMessageDataListFromCache();
                FillOfflineMessageDataListFromCache();
            }
            else
            {
                await FetchOfflineMessageDataListFromCache();
                await QueryChatDetailsData(ChatId);
                await FetchEarlierMessages();
            }
            IsBusy = false; OnPropertyChanged(nameof(IsPullToRefreshEnabled)); OnPropertyChanged(nameof(ShowMessagingControls));
        }
        
        // FillMessageDataListFromCache
        private void FillMessageDataListFromCache()
        {
            List<MessageData> cachedMessages = _messageDataManager.GetMessageDataFromCache();
            bool isPresentMessages = cachedMessages != null && cachedMessages.Any();
            List<MessageData> chatMessages = new List<MessageData>();
            if (isPresentMessages) {
                chatMessages = new List<MessageData>(cachedMessages.Where(c => c.ChatId == ChatId));
            }
            if (chatMessages.Count > 0)
            {
                foreach (var message in chatMessages)
                {
                    // Same owner order as the live handler, with an extra step: a message from the
                    // current user shows "Me" when no member record matches.
                    var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == message.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == message.FromUserId).UserName : message.FromAdmin ? "Admin" : message.FromUserId == UserName ? "Me" : message.FromUserId == "ChatBot" ? message.FromUserId : "Other User";
                    MessageItemModel messageItem = new MessageItemModel()
                    {
                        ChatId = message.ChatId,
                        Date = Convert.ToDateTime(message.Timestamp),
                        FromUserId = message.FromUserId,
                        FromAdmin = message.FromUserId != UserName,
                        Content = message.Content,
                        MessageType = message.MessageType,
                        Sent = message.Sent,
                        Delivered = message.Delivered,
                        Seen = message.Seen,
                        MessageId = message.MessageId,
                        Owner = owner,
                        HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                        HasVideo = message.MessageType.Equals(MessageUtils.MessageType.Video.ToString()),
                        HasAttachment = message.MessageType.Equals(MessageUtils.MessageType.Attachment.ToString())
                    };
                    if (messageItem.HasImage)
                    {
                        string imagePath = Path.Combine(FileSystem.CacheDirectory, messageItem.Content);
                        ImageSource imageSource = ImageSource.FromFile(imagePath);
                        if (imageSource != null)
                        {
                            messageItem.Image = imageSource;
                        }
                    }
                    AddMessageToList(messageItem);
                }
            }
        }

        //FillOfflineMessageDataListFromCache
        private void FillOfflineMessageDataListFromCache()
        {
            List<MessageData> offlineSentMessages = _messageDataManager.GetOfflineSentMessageDataFromCache();
            if (offlineSentMessages != null && offlineSentMessages.Any())
            {
                List<MessageData> messages = new List<MessageData>();
                messages = new List<MessageData>(offlineSentMessages.Where(c => c.ChatId == ChatId));
                foreach (var message in messages)
                {
                    var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == message.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == message.FromUserId).UserName : message.FromAdmin ? "Admin" : message.FromUserId == UserName ? "Me" : message.FromUserId == "ChatBot" ? message.FromUserId : "Other User";
                    MessageItemModel messageItem = new MessageItemModel()
                    {
                        ChatId = message.ChatId,
                        Date = Convert.ToDateTime(message.Timestamp),
                        FromUserId = message.FromUserId,
                        FromAdmin = message.FromUserId != UserName,
                        Content = message.Content,
                        MessageType = message.MessageType,
                        Sent = message.Sent,
                        Delivered = message.Delivered,
                        Seen = message.Seen,
                        MessageId = message.MessageId,
                        Owner = owner,
                        HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                        HasVideo = message.MessageType.Equals(MessageUtils.MessageType.Video.ToString()),
                        HasAttachment = message.MessageType.Equals(MessageUtils.MessageType.Attachment.ToString())
                    };
                    if (messageItem.HasImage)
                    {
                        string imagePath = Path.Combine(FileSystem.CacheDirectory, messageItem.Content);
                        ImageSource imageSource = ImageSource.FromFile(imagePath);
                        if (imageSource != null)
                        {
                            messageItem.Image = imageSource;
                        }
                    }
                    AddMessageToList(messageItem);
                }
            }
        }

        // FetchOfflineMessageDataListFromCache
        private async Task FetchOfflineMessageDataListFromCache()
        {
            List<MessageData> offlineSentMessages = _messageDataManager.GetOfflineSentMessageDataFromCache();
            if (offlineSentMessages != null && offlineSentMessages.Any())
            {
                try
                {
                    await SetUserMessagesToSentFromCache(offlineSentMessages);
                }
                catch (UnAuthorizedException)
                {
                    await ShowAuthenticationPage();
                }
                catch (Exception e)
                {
                    InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                    LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
                }
            }
        }

        // SetUserMessagesToSentFromCache
        private async Task SetUserMessagesToSentFromCache(List<MessageData> offlineSentMessages)
        {
            List<MessageData> messages = new List<MessageData>();
            messages = new List<MessageData>(offlineSentMessages.Where(c => c.ChatId == ChatId));
            if (messages != null && messages.Count > 0)
            {
                foreach (var message in messages)
                {
                    var sentMessage = await _graphQLManager.SendMessageData(message.ChatId, message.MessageType, message.Content);
                    if (sentMessage != null)
                    {
                        RemoveImage();
                        RemoveVideo();
                        RemoveAttachment();
                        RemoveMediaView();
                        MessageContent = string.Empty;
                        var messageItem = await SetUserMessageStatusToDelivered(message);
                    }
                }
                // The whole filtered batch is removed from the queue after the loop, whether or
                // not each send returned a message. If a send throws, this line is not reached and
                // the entire batch stays queued.
                _messageDataManager.RemoveOfflineSentMessageDataToCache(messages);
            }
        }
        
        // ViewPreviousMessages
        private async Task ViewPreviousMessages()
        {
            MessageRequestModel messageRequestModel = new MessageRequestModel();
            if (MessageRequestModel != null && HasPreviousMessages)
            {
                messageRequestModel = await QueryEarlierMessageData(MessageRequestModel.ChatId, MessageRequestModel.QueryTimestamp, MessageRequestModel.NextToken);
            }
            if (messageRequestModel != null && messageRequestModel.NextToken != null)
            {
                MessageRequestModel = messageRequestModel;
            }
        }

        // FetchEarlierMessages
        private async Task FetchEarlierMessages()
        {
            MessageRequestModel messageRequestModel = new MessageRequestModel()
            {
                ChatId = ChatId,
                QueryTimestamp = !HasSearch ? DateTime.UtcNow.ToString("o") : Timestamp.AddDays(3).ToString("o"),
                NextToken = string.Empty
            };
            MessageRequestModel = await QueryEarlierMessageData(messageRequestModel.ChatId, messageRequestModel.QueryTimestamp, messageRequestModel.NextToken);
        }

        // QueryEarlierMessageData
        private async Task<MessageRequestModel> QueryEarlierMessageData(string chatId, string queryTimestamp, string nextToken)
        {
            MessageRequestModel messageRequestModel = new MessageRequestModel();
            try
            {
                if (!IsBusy)
                {
                    _userDialogs.ShowLoading("Loading...");
                }
                this.ClearErrors();
                FetchMessages = await _graphQLManager.QueryEarlierMessageData(chatId, queryTimestamp, nextToken);
                if (FetchMessages != null)
                {
                    ObservableCollection<MessageData> earlierMessages = FetchMessages.Messages;
                    // The next cursor keeps the server's token but resets QueryTimestamp to the
                    // current UTC time, not the timestamp that was just queried.
                    if (!string.IsNullOrEmpty(FetchMessages.NextToken))
                    {
                        MessageRequestModel newMessageRequestModel = new MessageRequestModel()
                        {
                            ChatId = ChatId,
                            QueryTimestamp = DateTime.UtcNow.ToString("o"),
                            NextToken = FetchMessages.NextToken
                        };
                        messageRequestModel = newMessageRequestModel;
                        HasPreviousMessages = true;
                    }
                    else
                    {
                        messageRequestModel = null;
                        HasPreviousMessages = false;
                    }
                    if (earlierMessages.Count > 0)
                    {
                        // Caches only the newest twenty messages of the page, in time order. For
                        // example, a page of 50 caches the 31st through 50th oldest, while a page
                        // of 12 caches all 12. The offline view can therefore show no more than
                        // these.
                        var messagesToCache = earlierMessages.OrderBy(o => Convert.ToDateTime(o.Timestamp)).TakeLast(20).ToList();
                        _messageDataManager.AddMessageDataToCache(messagesToCache);
                        // Each message takes the first branch that fits. Staff card messages and
                        // bot messages are built directly, with no status calls. Unseen messages
                        // from others are marked seen. Seen but undelivered messages from others
                        // are marked delivered. Everything else, including all of the user's own
                        // messages, is built directly.
                        foreach (var earlierMessage in earlierMessages)
                        {
                            if (ModelExtensions.IsMessageForStaffcard(earlierMessage) || earlierMessage.FromUserId == "ChatBot")
                            {
                                var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == earlierMessage.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == earlierMessage.FromUserId).UserName : earlierMessage.FromAdmin ? "Admin" : earlierMessage.FromUserId == UserName ? "Me" : earlierMessage.FromUserId == "ChatBot" ? earlierMessage.FromUserId : "Other User";
                                // Images are downloaded one at a time inside the loop, so a page
                                // with many images waits for each download in turn.
                                var image = earlierMessage.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(earlierMessage.Content) : null;
                                MessageItemModel messageItem = new MessageItemModel()
                                {
                                    ChatId = earlierMessage.ChatId,
                                    Date = Convert.ToDateTime(earlierMessage.Timestamp),
                                    FromUserId = earlierMessage.FromUserId,
                                    FromAdmin = earlierMessage.FromUserId != UserName,
                                    Content = earlierMessage.Content,
                                    MessageType = earlierMessage.MessageType,
                                    Sent = earlierMessage.Sent,
                                    Delivered = earlierMessage.Delivered,
                                    Seen = earlierMessage.Seen,
                                    MessageId = earlierMessage.MessageId,
                                    Owner = owner,
                                    Image = image,
                                    VideoLink = earlierMessage.Content.Contains(".mp4") || earlierMessage.Content.Contains(".mov") ? earlierMessage.Content : string.Empty,
                                    PdfLink = earlierMessage.Content.Contains(".pdf") ? earlierMessage.Content : string.Empty,
                                    HasImage = earlierMessage.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                                    HasVideo = earlierMessage.Content.Contains(".mp4") || earlierMessage.Content.Contains(".mov"),
                                    HasAttachment = earlierMessage.Content.Contains(".pdf"),
                                    Options = earlierMessage.Options,
                                    Replied = earlierMessage.Replied,
                                    Reply = earlierMessage.Reply
                                };
                                AddMessageToList(messageItem);
                            }
                            else if(earlierMessage.FromUserId != UserName && !earlierMessage.Seen)
                            {
                                var messageItem = await SetOtherUserMessageStatusToSeen(earlierMessage);
                                if (messageItem != null)
                                {
                                    AddMessageToList(messageItem);
                                }
                            }
                            else if (earlierMessage.FromUserId != UserName && !earlierMessage.Delivered)
                            {
                                var messageItem = await SetOtherUserMessageStatusToDelivered(earlierMessage);
                                if (messageItem != null)
                                {
                                    AddMessageToList(messageItem);
                                }
                            }
                            else
                            {
                                var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == earlierMessage.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == earlierMessage.FromUserId).UserName : earlierMessage.FromAdmin ? "Admin" : earlierMessage.FromUserId == UserName ? "Me" : earlierMessage.FromUserId == "ChatBot" ? earlierMessage.FromUserId : "Other User";
                                var image = earlierMessage.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(earlierMessage.Content) : null;
                                MessageItemModel messageItem = new MessageItemModel()
                                {
                                    ChatId = earlierMessage.ChatId,
                                    Date = Convert.ToDateTime(earlierMessage.Timestamp),
                                    FromUserId = earlierMessage.FromUserId,
                                    FromAdmin = earlierMessage.FromUserId != UserName,
                                    Content = earlierMessage.Content,
                                    MessageType = earlierMessage.MessageType,
                                    Sent = earlierMessage.Sent,
                                    Delivered = earlierMessage.Delivered,
                                    Seen = earlierMessage.Seen,
                                    MessageId = earlierMessage.MessageId,
                                    Owner = owner,
                                    Image = image,
                                    VideoLink = earlierMessage.Content.Contains(".mp4") || earlierMessage.Content.Contains(".mov") ? earlierMessage.Content : string.Empty,
                                    PdfLink = earlierMessage.Content.Contains(".pdf") ? earlierMessage.Content : string.Empty,
                                    HasImage = earlierMessage.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                                    HasVideo = earlierMessage.Content.Contains(".mp4") || earlierMessage.Content.Contains(".mov"),
                                    HasAttachment = earlierMessage.Content.Contains(".pdf"),
                                    Options = earlierMessage.Options,
                                    Replied = earlierMessage.Replied,
                                    Reply = earlierMessage.Reply
                                };
                                AddMessageToList(messageItem);
                            }
                        }
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            finally
            {
                // Mirrors the condition that showed the dialog, so the dialog is hidden only when
                // this call opened it.
                if (!IsBusy)
                {
                    _userDialogs.HideLoading();
                }
            }
            return messageRequestModel;
        }

        // SendQuestionReply
        private async Task<MessageData> SendQuestionReply(string chatId, string messageId, string reply)
        {
            IsBusy = true;
            MessageData messageData = null;
            try
            {
                messageData = await _graphQLManager.SetMessageStatusDataOnOptionSelected(chatId, messageId, reply, MessageStatus.Replied.ToString());
                UpdateRepliedMessageInList(messageId);
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            finally
            {
                IsBusy = false;
            }
            return messageData;
        }

        // SetOtherUserMessageStatusToSeen
        private async Task<MessageItemModel> SetOtherUserMessageStatusToSeen(MessageData message)
        {
            MessageItemModel messageItem = new MessageItemModel();
            try
            {
                this.ClearErrors();
                var updatedStatusMessage = await SetMessageStatusData(message.ChatId, message.MessageId, MessageStatus.Seen);
                if (updatedStatusMessage != null && !string.IsNullOrEmpty(updatedStatusMessage.ChatId))
                {
                    var receiptData = await SendMessageReceiptData(message.ChatId, message.MessageId, MessageStatus.Seen);
                    var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == updatedStatusMessage.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == updatedStatusMessage.FromUserId).UserName : updatedStatusMessage.FromAdmin ? "Admin" : updatedStatusMessage.FromUserId == "ChatBot" ? updatedStatusMessage.FromUserId : "Other User";
                    var image = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(message.Content) : null;
                    MessageItemModel updatedMessageItem = new MessageItemModel()
                    {
                        ChatId = updatedStatusMessage.ChatId,
                        Date = Convert.ToDateTime(updatedStatusMessage.Timestamp),
                        FromUserId = updatedStatusMessage.FromUserId,
                        FromAdmin = true,
                        Content = updatedStatusMessage.Content,
                        MessageType = updatedStatusMessage.MessageType,
                        Sent = updatedStatusMessage.Sent,
                        Delivered = updatedStatusMessage.Delivered,
                        Seen = updatedStatusMessage.Seen,
                        MessageId = updatedStatusMessage.MessageId,
                        Owner = owner,
                        Image = image,
                        VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                        PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                        HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                        HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                        HasAttachment = message.Content.Contains(".pdf"),
                        Options = message.Options,
                        Replied = message.Replied,
                        Reply = message.Reply
                    };
                    messageItem = updatedMessageItem;
                }
                else
                {
                    var receiptData = await SendMessageReceiptData(message.ChatId, message.MessageId, MessageStatus.Seen);
                    if (receiptData != null)
                    {
                        var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == receiptData.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == receiptData.FromUserId).UserName : message.FromAdmin ? "Admin" : updatedStatusMessage.FromUserId == "ChatBot" ? updatedStatusMessage.FromUserId : "Other User";
                        var image = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(message.Content) : null;
                        MessageItemModel updatedMessageItem = new MessageItemModel()
                        {
                            ChatId = receiptData.ChatId,
                            Date = Convert.ToDateTime(receiptData.ReceiptTimestamp),
                            FromUserId = receiptData.FromUserId,
                            FromAdmin = true,
                            Content = message.Content,
                            MessageType = message.MessageType,
                            Sent = message.Sent,
                            Delivered = message.Delivered,
                            Seen = true,
                            MessageId = message.MessageId,
                            Owner = owner,
                            Image = image,
                            VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                            PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                            HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                            HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                            HasAttachment = message.Content.Contains(".pdf"),
                            Options = message.Options,
                            Replied = message.Replied,
                            Reply = message.Reply
                        };
                        messageItem = updatedMessageItem;
                    }
                    else
                    {
                        var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == message.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == message.FromUserId).UserName : message.FromAdmin ? "Admin" : updatedStatusMessage.FromUserId == "ChatBot" ? updatedStatusMessage.FromUserId : "Other User";
                        var image = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(message.Content) : null;
                        MessageItemModel updatedMessageItem = new MessageItemModel()
                        {
                            ChatId = message.ChatId,
                            Date = Convert.ToDateTime(message.Timestamp),
                            FromUserId = message.FromUserId,
                            FromAdmin = true,
                            Content = message.Content,
                            MessageType = message.MessageType,
                            Sent = message.Sent,
                            Delivered = message.Delivered,
                            Seen = true,
                            MessageId = message.MessageId,
                            Owner = owner,
                            Image = image,
                            VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                            PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                            HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                            HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                            HasAttachment = message.Content.Contains(".pdf"),
                            Options = message.Options,
                            Replied = message.Replied,
                            Reply = message.Reply
                        };
                        messageItem = updatedMessageItem;
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            return messageItem;
        }

        // SetOtherUserMessageStatusToDelivered
        private async Task<MessageItemModel> SetOtherUserMessageStatusToDelivered(MessageData message)
        {
            MessageItemModel messageItem = new MessageItemModel();
            try
            {
                this.ClearErrors();
                var updatedStatusMessage = await SetMessageStatusData(message.ChatId, message.MessageId, MessageStatus.Delivered);
                if (updatedStatusMessage != null && !string.IsNullOrEmpty(updatedStatusMessage.ChatId))
                {
                    var receiptData = await SendMessageReceiptData(message.ChatId, message.MessageId, MessageStatus.Seen);
                    var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == updatedStatusMessage.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == updatedStatusMessage.FromUserId).UserName : updatedStatusMessage.FromAdmin ? "Admin" : updatedStatusMessage.FromUserId == "ChatBot" ? updatedStatusMessage.FromUserId : "Other User";
                    var image = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(message.Content) : null;
                    MessageItemModel updatedMessageItem = new MessageItemModel()
                    {
                        ChatId = updatedStatusMessage.ChatId,
                        Date = Convert.ToDateTime(updatedStatusMessage.Timestamp),
                        FromUserId = updatedStatusMessage.FromUserId,
                        FromAdmin = true,
                        Content = updatedStatusMessage.Content,
                        MessageType = updatedStatusMessage.MessageType,
                        Sent = updatedStatusMessage.Sent,
                        Delivered = updatedStatusMessage.Delivered,
                        Seen = updatedStatusMessage.Seen,
                        MessageId = updatedStatusMessage.MessageId,
                        Owner = owner,
                        Image = image,
                        VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                        PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                        HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                        HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                        HasAttachment = message.Content.Contains(".pdf"),
                        Options = message.Options,
                        Replied = message.Replied,
                        Reply = message.Reply
                    };
                    messageItem = updatedMessageItem;
                }
                else
                {
                    var receiptData = await SendMessageReceiptData(message.ChatId, message.MessageId, MessageStatus.Seen);
                    if (receiptData != null)
                    {
                        var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == receiptData.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == receiptData.FromUserId).UserName : message.FromAdmin ? "Admin" : updatedStatusMessage.FromUserId == "ChatBot" ? updatedStatusMessage.FromUserId : "Other User";
                        var image = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(message.Content) : null;
                        MessageItemModel updatedMessageItem = new MessageItemModel()
                        {
                            ChatId = receiptData.ChatId,
                            Date = Convert.ToDateTime(receiptData.ReceiptTimestamp),
                            FromUserId = receiptData.FromUserId,
                            FromAdmin = true,
                            Content = message.Content,
                            MessageType = message.MessageType,
                            Sent = message.Sent,
                            Delivered = message.Delivered,
                            Seen = true,
                            MessageId = message.MessageId,
                            Owner = owner,
                            Image = image,
                            VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                            PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                            HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                            HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                            HasAttachment = message.Content.Contains(".pdf"),
                            Options = message.Options,
                            Replied = message.Replied,
                            Reply = message.Reply
                        };
                        messageItem = updatedMessageItem;
                    }
                    else
                    {
                        var owner = (ChatUsers != null && ChatUsers.Count > 0 && ChatUsers.FirstOrDefault(x => x.UserId == message.FromUserId) != null) ? ChatUsers.FirstOrDefault(x => x.UserId == message.FromUserId).UserName : message.FromAdmin ? "Admin" : updatedStatusMessage.FromUserId == "ChatBot" ? updatedStatusMessage.FromUserId : "Other User";
                        var image = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(message.Content) : null;
                        MessageItemModel updatedMessageItem = new MessageItemModel()
                        {
                            ChatId = message.ChatId,
                            Date = Convert.ToDateTime(message.Timestamp),
                            FromUserId = message.FromUserId,
                            FromAdmin = true,
                            Content = message.Content,
                            MessageType = message.MessageType,
                            Sent = message.Sent,
                            Delivered = message.Delivered,
                            Seen = true,
                            MessageId = message.MessageId,
                            Owner = owner,
                            Image = image,
                            VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                            PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                            HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                            HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                            HasAttachment = message.Content.Contains(".pdf"),
                            Options = message.Options,
                            Replied = message.Replied,
                            Reply = message.Reply
                        };
                        messageItem = updatedMessageItem;
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            return messageItem;
        }

        // SetUserMessageStatusToDelivered
        private async Task<MessageItemModel> SetUserMessageStatusToDelivered(MessageData message)
        {
            MessageItemModel messageItem = new MessageItemModel();
            try
            {
                this.ClearErrors();
                var updatedStatusMessage = await SetMessageStatusData(message.ChatId, message.MessageId, MessageStatus.Delivered);
                if (updatedStatusMessage != null && !string.IsNullOrEmpty(updatedStatusMessage.ChatId))
                {
                    var receiptData = await SendMessageReceiptData(message.ChatId, message.MessageId, MessageStatus.Delivered);
                    var image = updatedStatusMessage.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(updatedStatusMessage.Content) : null;
                    MessageItemModel updatedMessageItem = new MessageItemModel()
                    {
                        ChatId = updatedStatusMessage.ChatId,
                        Date = Convert.ToDateTime(updatedStatusMessage.Timestamp),
                        FromUserId = updatedStatusMessage.FromUserId,
                        FromAdmin = false,
                        Content = updatedStatusMessage.Content,
                        MessageType = updatedStatusMessage.MessageType,
                        Sent = updatedStatusMessage.Sent,
                        Delivered = updatedStatusMessage.Delivered,
                        Seen = updatedStatusMessage.Seen,
                        MessageId = updatedStatusMessage.MessageId,
                        Owner = "Me",
                        Image = image,
                        VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                        PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                        HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                        HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                        HasAttachment = message.Content.Contains(".pdf"),
                        Options = message.Options,
                        Replied = message.Replied,
                        Reply = message.Reply
                    };
                    messageItem = updatedMessageItem;
                }
                else
                {
                    var receiptData = await SendMessageReceiptData(message.ChatId, message.MessageId, MessageStatus.Delivered);
                    var image = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(message.Content) : null;
                    if(receiptData != null)
                    {
                        MessageItemModel updatedMessageItem = new MessageItemModel()
                        {
                            ChatId = message.ChatId,
                            Date = Convert.ToDateTime(receiptData.ReceiptTimestamp),
                            FromUserId = message.FromUserId,
                            FromAdmin = false,
                            Content = message.Content,
                            MessageType = message.MessageType,
                            Sent = message.Sent,
                            Delivered = true,
                            Seen = message.Seen,
                            MessageId = message.MessageId,
                            Owner = "Me",
                            Image = image,
                            VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                            PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                            HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                            HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                            HasAttachment = message.Content.Contains(".pdf")
                        };
                        messageItem = updatedMessageItem;
                    }
                    else
                    {
                        MessageItemModel updatedMessageItem = new MessageItemModel()
                        {
                            ChatId = message.ChatId,
                            Date = Convert.ToDateTime(message.Timestamp),
                            FromUserId = message.FromUserId,
                            FromAdmin = false,
                            Content = message.Content,
                            MessageType = message.MessageType,
                            Sent = message.Sent,
                            Delivered = true,
                            Seen = message.Seen,
                            MessageId = message.MessageId,
                            Owner = "Me",
                            Image = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(message.Content) : null,
                            VideoLink = message.Content.Contains(".mp4") || message.Content.Contains(".mov") ? message.Content : string.Empty,
                            PdfLink = message.Content.Contains(".pdf") ? message.Content : string.Empty,
                            HasImage = message.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                            HasVideo = message.Content.Contains(".mp4") || message.Content.Contains(".mov"),
                            HasAttachment = message.Content.Contains(".pdf"),
                            Options = message.Options,
                            Replied = message.Replied,
                            Reply = message.Reply
                        };
                        messageItem = updatedMessageItem;
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            return messageItem;
        }

        // SetMessageStatusData
        public async Task<MessageData> SetMessageStatusData(string chatId, string messageId, MessageStatus status)
        {
            MessageData message = new MessageData();
            try
            {
                this.ClearErrors();
                var updatedStatusMessage = await _graphQLManager.SetMessageStatusData(chatId, messageId, status.ToString());
                if (updatedStatusMessage != null)
                {
                    message = updatedStatusMessage;
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            return message;
        }

        // SendMessageReceiptData
        public async Task<ReceiptData> SendMessageReceiptData(string chatId, string messageId, MessageStatus status)
        {
            ReceiptData receiptData = new ReceiptData();
            try
            {
                this.ClearErrors();
                var receipt = await _graphQLManager.SendMessageReceiptData(chatId, messageId, status.ToString());
                if (receipt != null)
                {
                    receiptData = receipt;
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            return receiptData;
        }

        // AddMessageToList
        private void AddMessageToList(MessageItemModel messageItem)
        {
            try
            {
                this.ClearErrors();
                NewMessageList = MessageList.ToList();
                NewMessageList.Add(messageItem);
                InitializeMessageList();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
        }

        // InitializeMessageList
        private void InitializeMessageList()
        {
            if (NewMessageList != null && NewMessageList.Count > 0)
            {
                MessageList = NewMessageList.OrderBy(m => m.Date);
                if (MessageList.Count() > 0)
                {
                    if(HasSearch && !string.IsNullOrEmpty(MessageId))
                    {
                        var messageItem = MessageList.FirstOrDefault(m => m.MessageId == MessageId);
                        ScrollToItem(messageItem, ScrollToPosition.Start);
                    }
                    else
                    {
                        var messageItem = MessageList.Last();
                        ScrollToItem(messageItem, ScrollToPosition.End);
                    }
                }
            }
        }

        // ScrollToItem
        private void ScrollToItem(MessageItemModel messageItemModel, ScrollToPosition position)
        {
            if (View.ListView != null && messageItemModel != null)
            {
                View.ListView.ScrollTo(messageItemModel, position, false);
            }
        }

        // SendMessageData
        public async Task SendMessageData(string chatId, string messageType, string content)
        {
            try
            {
                this.ClearErrors();
                var sentMessage = await _graphQLManager.SendMessageData(chatId, messageType, content);
                if (sentMessage != null)
                {
                    RemoveImage();
                    RemoveVideo();
                    RemoveAttachment();
                    RemoveMediaView();
                    MessageContent = string.Empty;
                    var image = sentMessage.MessageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(sentMessage.Content) : null;
                    MessageItemModel sentMessageItem = new MessageItemModel()
                    {
                        ChatId = sentMessage.ChatId,
                        Date = Convert.ToDateTime(sentMessage.Timestamp),
                        FromUserId = sentMessage.FromUserId,
                        FromAdmin = false,
                        Content = sentMessage.Content,
                        MessageType = sentMessage.MessageType,
                        Sent = sentMessage.Sent,
                        Delivered = sentMessage.Delivered,
                        Seen = sentMessage.Seen,
                        MessageId = sentMessage.MessageId,
                        Owner = "Me",
                        Image = image,
                        VideoLink = sentMessage.Content.Contains(".mp4") || sentMessage.Content.Contains(".mov") ? sentMessage.Content : string.Empty,
                        PdfLink = sentMessage.Content.Contains(".pdf") ? sentMessage.Content : string.Empty,
                        HasImage = sentMessage.MessageType.Equals(MessageUtils.MessageType.Image.ToString()),
                        HasVideo = sentMessage.Content.Contains(".mp4") || sentMessage.Content.Contains(".mov"),
                        HasAttachment = sentMessage.Content.Contains(".pdf")
                    };
                    AddMessageToList(sentMessageItem);
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
        }

        // SendOfflineMessageData
        public async Task SendOfflineMessageData(string chatId, string messageType, string content)
        {
            MessageItemModel messageItem = new MessageItemModel();
            var image = messageType.Equals(MessageUtils.MessageType.Image.ToString()) ? await GetMediaFromServer(content) : null;
            MessageItemModel updatedMessageItem = new MessageItemModel()
            {
                ChatId = chatId,
                Date = Convert.ToDateTime(DateTime.Now.ToString("o")),
                FromUserId = UserName,
                FromAdmin = false,
                Content = content,
                MessageType = messageType,
                Sent = false,
                Delivered = false,
                Seen = false,
                MessageId = null,
                Owner = "Me",
                Image = image,
                VideoLink = content.Contains(".mp4") || content.Contains(".mov") ? content : string.Empty,
                PdfLink = content.Contains(".pdf") ? content : string.Empty,
                HasImage = messageType.Equals(MessageUtils.MessageType.Image.ToString()),
                HasVideo = content.Contains(".mp4") || content.Contains(".mov"),
                HasAttachment = content.Contains(".pdf")
            };
            messageItem = updatedMessageItem;
            RemoveImage();
            RemoveVideo();
            RemoveAttachment();
            RemoveMediaView();
            MessageContent = string.Empty;
            AddMessageToList(messageItem);
        }

        #endregion

        #region SendImageContent

        // SendMessage
        private async Task SendMessage()
        {
            try
            {
                // Whitespace-only text passes this check because only null or empty is rejected.
                if (!HasMediaContent && string.IsNullOrEmpty(MessageContent))
                {
                    _userDialogs.Toast("Please write a message before sending.");
                    return;
                }
                _userDialogs.ShowLoading("Sending...");
                if (Image != null && !string.IsNullOrEmpty(MediaPath))
                {
                    if (IsNetworkOffline)
                    {
                        _userDialogs.Toast("You're currently offline. Sending image requires internet. Check your network.");
                        return;
                    }
                    // Only ChatId, MessageType and Content of the MessageData built below reach
                    // the server. Its flags and timestamp go no further than this method.
                    string response = await _mediaApiWebservice.UploadMessagingPhotoToServer(ChatId, MediaPath);
                    if (!string.IsNullOrEmpty(response))
                    {
                        if (IsNetworkOffline)
                        {
                            MessageData postedMessageData = new MessageData()
                            {
                                ChatId = ChatId,
                                Timestamp = DateTime.Now.ToString("o"),
                                FromUserId = UserName,
                                Content = response,
                                MessageType = MessageUtils.MessageType.Image.ToString(),
                                Seen = false,
                                Delivered = false,
                                Sent = false
                            };
                            List<MessageData> offlineSentMessages = new List<MessageData>() { postedMessageData };
                            AddOfflineMessagesToCache(offlineSentMessages);
                            await SendOfflineMessageData(postedMessageData.ChatId, postedMessageData.MessageType, postedMessageData.Content);
                            return;
                        }
                        else
                        {
                            MessageData postedMessageData = new MessageData()
                            {
                                ChatId = ChatId,
                                Timestamp = DateTime.Now.ToString("o"),
                                FromUserId = UserName,
                                Content = response,
                                MessageType = MessageUtils.MessageType.Image.ToString(),
                                Seen = false,
                                Delivered = true,
                                Sent = true
                            };
                            await SendMessageData(postedMessageData.ChatId, postedMessageData.MessageType, postedMessageData.Content);
                            return;
                        }
                    }
                    await _userDialogs.AlertAsync("Something went wrong while processing request.");
                }
                else if (!string.IsNullOrEmpty(VideoPath))
                {
                    if (IsNetworkOffline)
                    {
                        _userDialogs.Toast("You're currently offline. Sending video requires internet. Check your network.");
                        return;
                    }
                    // All three media branches upload MediaPath, which each picker sets to the
                    // copy it wrote into the cache directory.
                    string response = await _mediaApiWebservice.UploadMessagingPhotoToServer(ChatId, MediaPath);
                    if (!string.IsNullOrEmpty(response))
                    {
                        if (IsNetworkOffline)
                        {
                            MessageData postedMessageData = new MessageData()
                            {
                                ChatId = ChatId,
                                Timestamp = DateTime.Now.ToString("o"),
                                FromUserId = UserName,
                                Content = response,
                                MessageType = MessageUtils.MessageType.Image.ToString(),
                                Seen = false,
                                Delivered = false,
                                Sent = false
                            };
                            List<MessageData> offlineSentMessages = new List<MessageData>() { postedMessageData };
                            AddOfflineMessagesToCache(offlineSentMessages);
                            await SendOfflineMessageData(postedMessageData.ChatId, postedMessageData.MessageType, postedMessageData.Content);
                        }
                        else
                        {
                            MessageData postedMessageData = new MessageData()
                            {
                                ChatId = ChatId,
                                Timestamp = DateTime.Now.ToString("o"),
                                FromUserId = UserName,
                                Content = response,
                                MessageType = MessageUtils.MessageType.Image.ToString(),
                                Seen = false,
                                Delivered = true,
                                Sent = true
                            };
                            await SendMessageData(postedMessageData.ChatId, postedMessageData.MessageType, postedMessageData.Content);
                        }
                    }
                    else
                    {
                        await _userDialogs.AlertAsync("Something went wrong while processing request.");
                    }
                }
                else if (!string.IsNullOrEmpty(FilePath))
                {
                    if (IsNetworkOffline)
                    {
                        _userDialogs.Toast("You're currently offline. Sending attachment requires internet. Check your network.");
                        return;
                    }
                    string response = await _mediaApiWebservice.UploadMessagingPhotoToServer(ChatId, MediaPath);
                    if (!string.IsNullOrEmpty(response))
                    {
                        if (IsNetworkOffline)
                        {
                            MessageData postedMessageData = new MessageData()
                            {
                                ChatId = ChatId,
                                Timestamp = DateTime.Now.ToString("o"),
                                FromUserId = UserName,
                                Content = response,
                                MessageType = MessageUtils.MessageType.Image.ToString(),
                                Seen = false,
                                Delivered = false,
                                Sent = false
                            };
                            List<MessageData> offlineSentMessages = new List<MessageData>() { postedMessageData };
                            AddOfflineMessagesToCache(offlineSentMessages);
                            await SendOfflineMessageData(postedMessageData.ChatId, postedMessageData.MessageType, postedMessageData.Content);
                        }
                        else
                        {
                            MessageData postedMessageData = new MessageData()
                            {
                                ChatId = ChatId,
                                Timestamp = DateTime.Now.ToString("o"),
                                FromUserId = UserName,
                                Content = response,
                                MessageType = MessageUtils.MessageType.Image.ToString(),
                                Seen = false,
                                Delivered = true,
                                Sent = true
                            };
                            await SendMessageData(postedMessageData.ChatId, postedMessageData.MessageType, postedMessageData.Content);
                        }
                    }
                    else
                    {
                        await _userDialogs.AlertAsync("Something went wrong while processing request.");
                    }
                }
                else
                {
                    // Text is the one branch that can queue while offline without an upload. The
                    // message is stored in the offline cache, shown locally, and sent by the next
                    // online LoadProperties.
                    if (IsNetworkOffline)
                    {
                        MessageData postedMessageData = new MessageData()
                        {
                            ChatId = ChatId,
                            Timestamp = DateTime.Now.ToString("o"),
                            FromUserId = UserName,
                            Content = MessageContent,
                            MessageType = MessageUtils.MessageType.Text.ToString(),
                            Seen = false,
                            Delivered = false,
                            Sent = false
                        };
                        List<MessageData> offlineSentMessages = new List<MessageData>() { postedMessageData };
                        AddOfflineMessagesToCache(offlineSentMessages);
                        await SendOfflineMessageData(postedMessageData.ChatId, postedMessageData.MessageType, postedMessageData.Content);
                        return;
                    }
                    else
                    {
                        MessageData postedMessageData = new MessageData()
                        {
                            ChatId = ChatId,
                            Timestamp = DateTime.Now.ToString("o"),
                            FromUserId = UserName,
                            Content = MessageContent,
                            MessageType = MessageUtils.MessageType.Text.ToString(),
                            Seen = false,
                            Delivered = true,
                            Sent = true
                        };
                        await SendMessageData(postedMessageData.ChatId, postedMessageData.MessageType, postedMessageData.Content);
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        }

        // AddOfflineMessagesToCache
        private void AddOfflineMessagesToCache(List<MessageData> offlineSentMessages)
        {
            if (offlineSentMessages != null && offlineSentMessages.Count > 0)
            {
                _messageDataManager.AddOfflineSentMessageDataToCache(offlineSentMessages);
            }
        }

        // ChooseFile
        private async Task ChooseFile()
        {
            var actionSheet = await _userDialogs.ActionSheetAsync("Choose action:", "Cancel", null, buttons: new[] { "Take Photo", "Select Photo" });
            switch (actionSheet)
            {
                case "Take Photo":
                    await TakePhotoAsync();
                    break;
                case "Select Photo":
                    var imageOptions = new MediaPickerOptions()
                    {
                        Title = "Please select a photo"
                    };
                    await PickAndShowImage(imageOptions);
                    break;
                case "Select Video":
                    var videoOptions = new PickOptions()
                    {
                        PickerTitle = "Please select a video",
                        FileTypes = FilePickerFileType.Videos
                    };
                    await PickAndShowVideo(videoOptions);
                    break;
                case "Select Attachment":
                    var pdfOptions = new PickOptions()
                    {
                        PickerTitle = "Please select a PDF",
                        FileTypes = FilePickerFileType.Pdf
                    };
                    await PickAndShowAttachment(pdfOptions);
                    break;
            }
        }

        // PickAndShowImage
        private async Task<FileResult> PickAndShowImage(MediaPickerOptions options)
        {
            try
            {
                var result = await MediaPicker.PickPhotoAsync(options);
                if (result != null)
                {
                    RemoveImage();
                    RemoveVideo();
                    RemoveAttachment();
                    RemoveMediaView();
                    MediaPath = Path.Combine(FileSystem.CacheDirectory, result.FileName);
                    using (var stream = await result.OpenReadAsync())
                    using (FileStream = File.OpenWrite(MediaPath))
                        await stream.CopyToAsync(FileStream);
                    RowTwoDefinition = new GridLength(1, GridUnitType.Auto);
                    Image = ImageSource.FromFile(MediaPath);
                    MediaName = result.FileName ?? "";
                    HasMediaContent = true;
                }
                return result;
            }
            catch (Exception e)
            {
                await _userDialogs.AlertAsync("Something went wrong processing.  \n Error: " + e.Message);
            }
            return null;
        }

        // PickAndShowVideo
        private async Task<FileResult> PickAndShowVideo(PickOptions options)
        {
            try
            {
                var result = await FilePicker.PickAsync(options);
                if (result != null)
                {
                    RemoveImage();
                    RemoveVideo();
                    RemoveAttachment();
                    RemoveMediaView();
                    MediaPath = Path.Combine(FileSystem.CacheDirectory, result.FileName);
                    using (var stream = await result.OpenReadAsync())
                    using (FileStream = File.OpenWrite(MediaPath))
                        await stream.CopyToAsync(FileStream);
                    RowOneDefinition = new GridLength(100);
                    VideoPath = result.FullPath;
                    MediaName = result.FileName ?? "";
                    HasMediaContent = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                await _userDialogs.AlertAsync("Something went wrong processing.  \n Error: " + e.Message);
            }
            return null;
        }

        // PickAndShowAttachment
        private async Task<FileResult> PickAndShowAttachment(PickOptions options)
        {
            try
            {
                var result = await FilePicker.PickAsync(options);
                if (result != null)
                {
                    RemoveImage();
                    RemoveVideo();
                    RemoveAttachment();
                    RemoveMediaView();
                    MediaPath = Path.Combine(FileSystem.CacheDirectory, result.FileName);
                    using (var stream = await result.OpenReadAsync())
                    using (FileStream = File.OpenWrite(MediaPath))
                        await stream.CopyToAsync(FileStream);
                    RowThreeDefinition = new GridLength(1, GridUnitType.Auto);
                    FilePath = result.FileName ?? "";
                    MediaName = FilePath;
                    HasMediaContent = true;
                }
                return result;
            }
            catch (Exception e)
            {
                await _userDialogs.AlertAsync("Something went wrong processing.  \n Error: " + e.Message);
            }
            return null;
        }

        // TakePhotoAsync
        async Task TakePhotoAsync()
        {
            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                await LoadPhotoAsync(photo);
            }
            catch (FeatureNotSupportedException)
            {
                await _userDialogs.AlertAsync("Feature is not supported.");
            }
            catch (PermissionException)
            {
                await _userDialogs.AlertAsync("Permission is not granted to execute this process.");
            }
            catch (Exception e)
            {
                await _userDialogs.AlertAsync("Something went wrong processing. \n Error: " + e.Message);
            }
        }

        // LoadPhotoAsync
        async Task LoadPhotoAsync(FileResult photo)
        {
            if (photo == null)
            {
                return;
            }
            RemoveImage();
            RemoveVideo();
            RemoveAttachment();
            RemoveMediaView();
            MediaPath = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
            using (var stream = await photo.OpenReadAsync())
            using (FileStream = File.OpenWrite(MediaPath))
                await stream.CopyToAsync(FileStream);
            RowTwoDefinition = new GridLength(1, GridUnitType.Auto);
            Image = ImageSource.FromFile(MediaPath);
            MediaName = photo.FileName.ToString();
            HasMediaContent = true;
        }

        // RemoveImage
        private void RemoveImage()
        {
            RemoveMediaView();
            if (Image != null)
            {
                Image = null;
            }
            if (!string.IsNullOrEmpty(MediaPath))
            {
                MediaPath = null;
            }
        }

        // RemoveVideo
        private void RemoveVideo()
        {
            RemoveMediaView();
            if (!string.IsNullOrEmpty(VideoPath))
            {
                VideoPath = null;
            }
        }

        // RemoveAttachment
        private void RemoveAttachment()
        {
            RemoveMediaView();
            if (FilePath != null)
            {
                FilePath = null;
            }
        }

        // RemoveMediaView
        private void RemoveMediaView()
        {
            RowOneDefinition = new GridLength(0);
            RowTwoDefinition = new GridLength(0);
            RowThreeDefinition = new GridLength(0);
            MediaName = string.Empty;
            HasMediaContent = false;
        }

        // GetMediaFromServer
        private async Task<ImageSource> GetMediaFromServer(string content)
        {
            byte[] byteArray = null;
            if (IsStaffCardApprovalImage(content))
            {
                var contentArray = content.Split("|");
                string userGuidRequestingApproval = contentArray[1];
                string imageGuid = contentArray[2];
                byte[] image = await GetStaffCardPhotoForApprovalFromServer(userGuidRequestingApproval, imageGuid);
                byteArray = image;
                // The byte array is captured by the stream factory, so each time the image source
                // asks for data it gets a fresh MemoryStream over the same bytes.
                return byteArray != null ? ImageSource.FromStream(() => new MemoryStream(byteArray)) : ImageSource.FromFile("img_placeholder.png");
            }
            int position = content.LastIndexOf("/") + 1;
            string mediaPath = content.Substring(position, content.Length - position);
            byte[] byteImage = await GetPhotoFromServer(mediaPath);
            byteArray = byteImage;
            return byteArray != null ? ImageSource.FromStream(() => new MemoryStream(byteArray)) : ImageSource.FromFile("img_placeholder.png");
        }

        // IsStaffCardApprovalImage
        bool IsStaffCardApprovalImage(string content)
        {
            return HelperMethodsUtil.IsStaffCardApprovalImage(content);
        }

        // GetStaffCardPhotoForApprovalFromServer
        private async Task<byte[]> GetStaffCardPhotoForApprovalFromServer(string userGuidRequestingApproval, string imageGuid)
        {
            byte[] image = null;
            try
            {
                this.ClearErrors();
                image = await _staffCardMediaManager.GetImageForApproval(userGuidRequestingApproval, imageGuid);
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            return image;
        }

        // GetPhotoFromServer
        private async Task<byte[]> GetPhotoFromServer(string imagePath)
        {
            byte[] image = null;
            try
            {
                this.ClearErrors();
                image = await _mediaApiWebservice.GetMessagingPhotoFromServer(ChatId, imagePath);
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
            return image;
        }

        #endregion

        #region View Content

        //ViewImageContent
        private async Task ViewImageContent(MessageItemModel messageItemModel)
        {
            await _navigationService.PushToImageSourceDialog(messageItemModel.Image);
        }

        private async Task ViewVideoContent(MessageItemModel messageItemModel)
        {
            var param = new VideoParam() { VideoContent = "https://www.learningcontainer.com/wp-content/uploads/2020/05/sample-mp4-file.mp4" }; 
            await _navigationService.PushToVideoPage(param);
        }

        // ViewAttachmentContent
        private async Task ViewAttachmentContent(MessageItemModel messageItemModel)
        {
            string presignedUrl = "http://www.africau.edu/images/default/sample.pdf";
            string pdfUrl = "https://docs.google.com/viewer?url=" + presignedUrl + "&embedded=true";
            // On Android the PDF is opened through an online document viewer URL in embedded mode.
            // Other platforms open the PDF address directly.
            string pdfLink = Device.RuntimePlatform == "Android" ? pdfUrl : presignedUrl;
            try
            {
                await OpenPdfLink(pdfLink);
            }
            catch (Exception e)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam() { UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A", CentreName = CentreName ?? "N/A", RetailerName = RetailerName ?? "N/A" };
                LogError(e); AddToErrorMessageList(infoParam, new string[] { e.Message }, "");
            }
        }

        // OpenPdfLink
        public Task OpenPdfLink(string pdfLink)
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                var options = new BrowserLaunchOptions
                {
                    Flags = BrowserLaunchFlags.PresentAsFormSheet
                };
                return Browser.OpenAsync(pdfLink, options);
            });
        }

        #endregion

        #region Navigations

        //NavigateBack
        private async Task NavigateBack()
        {
            Preferences.Set("IsCurrentMessagePage", false);
            _messagingHub.BroadcastMessage("ReloadChatPage");
            await _navigationService.PopPage(0);
        }

        // ShowAuthenticationPage
        private async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
            await ProcessUserLogout(_userLoginService);
        }

        /// <summary>
        /// Method used for updating the status of Approved question-replied message in realtime
        /// </summary>
        /// <param name="messageId"></param>
        private void UpdateRepliedMessageInList(string messageId)
        {
            var messageItems = MessageList;
            var messageItem = messageItems.FirstOrDefault(m => m.MessageId == messageId);
            if (messageItem != null)
            {
                messageItem.Replied = true;
                MessageList = NewMessageList.OrderBy(n => n.Date);
                if (MessageList.Count() > 0)
                {
                    var message = MessageList.Last();
                    ScrollToItem(message, ScrollToPosition.End);
                }
            }
        }

        #endregion

        /// <summary>
        /// Processes and manages the incoming message
        /// </summary>
        /// <param name="messageKey"></param>
        /// <param name="parameter"></param>
        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            if (messageKey == "RecievedSubscriptionMessagePage")
            {
                await OnMessageReceived(parameter);
            }
        }
    }

}

/*
 * Backs a page where the user names and creates a new chat. The view binds ChatName and the
 * remaining-character count, and CreateChatCommand runs CreateChat, which turns away an empty name
 * and otherwise passes it to CreateChatData. That method asks the GraphQL manager to create the
 * chat while a loading dialog is shown. On success it broadcasts "ReloadChatPage" with the new
 * chat data and pops this page. An unauthorized error shows an alert and then logs the user out;
 * any other error is logged and added to the error list along with user and retailer details.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using Cydarex.Exceptions;
using Cydarex.Managers;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Xamarin.Forms;
using static Cydarex.Constants.ErrorMessageConstants;

namespace Cydarex.ViewModels
{
    public class CreateChatPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// The limit feeds both MaxChatNameCharacter and the countdown in
        /// CharacterAvailableForChatName.
        /// </summary>
        const int MAX_CHAT_NAME_CHAR_LIMIT = 80;

        string _chatName;
        string _navigationBarTitle;

        readonly IUserInfoManager _userInfoManager;
        readonly INavigationService _navigationService;
        readonly IUserDialogs _userDialogs;
        readonly IGraphQLManager _graphQLManager;
        readonly IUserLoginService _userLoginService;
        readonly IMessagingHub _messagingHub;

        public CreateChatPageViewModel(IOrientationHandler orientationHandler,
                                       IUserInfoManager userInfoManager,
                                       INavigationService navigationService,
                                       IUserDialogs userDialogs,
                                       IGraphQLManager graphQLManager,
                                       IUserLoginService userLoginService,
                                       IMessagingHub messagingHub)
            : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _graphQLManager = graphQLManager;
            _userLoginService = userLoginService;
            _messagingHub = messagingHub;

            ShowNavigationBar = true;

            RotatePortait();

            CreateChatCommand = new Command(async () => { await CreateChat(); });
        }

        public ICommand CreateChatCommand { get; set; }

        public string CentreName => App.RetailerInfo?.CentreName.ToString();

        public string RetailerName => App.RetailerInfo?.RetailerName.ToString();

        public string ChatName
        {
            get => _chatName;
            set
            {
                // The countdown is computed, not stored, so this setter must raise its change
                // itself or the bound counter would not update as the user types.
                SetProperty(ref _chatName, value, nameof(ChatName));

                OnPropertyChanged(nameof(CharacterAvailableForChatName));
            }
        }

        /// <summary>
        /// Computed from base-class state; within this class it is re-raised only when connectivity
        /// changes.
        /// </summary>
        public bool IsSendChatEnabled => !IsBusy && !IsNetworkOffline;

        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value, nameof(NavigationBarTitle));
        }

        public int MaxChatNameCharacter => MAX_CHAT_NAME_CHAR_LIMIT;

        public int CharacterAvailableForChatName
        {
            get
            {
                // A null or empty name leaves the full 80; otherwise the length is subtracted, so
                // "Team" (4 characters) gives 76.
                if (string.IsNullOrEmpty(_chatName))
                    return MAX_CHAT_NAME_CHAR_LIMIT;
                else
                    return MAX_CHAT_NAME_CHAR_LIMIT - _chatName.Length;
            }
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);

            OnPropertyChanged(nameof(IsSendChatEnabled));
        }

        public override System.Threading.Tasks.Task Initialize()
        {
            // The work is queued on the UI thread and the returned task completes at once, so
            // callers do not wait for base initialization or for the title to be set.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();

                NavigationBarTitle = "New Chat";
            });

            return System.Threading.Tasks.Task.CompletedTask;
        }

        async System.Threading.Tasks.Task CreateChat()
        {
            // Null and empty names never reach the server; a name of only spaces is not turned
            // away here.
            if (!string.IsNullOrEmpty(ChatName))
            {
                await CreateChatData(ChatName);
            }
            else
            {
                _userDialogs.Toast("Please enter the chat name.");
            }
        }

        async System.Threading.Tasks.Task CreateChatData(string chatName)
        {
            try
            {
                _userDialogs.ShowLoading("Creating...");

                // Errors from an earlier attempt are cleared before the new request is made.
                ClearErrors();

                ChatData chatData = await _graphQLManager.CreateChatData(chatName);

                // A null result leaves the page open with no message; the finally block still
                // removes the loading dialog.
                if (chatData != null)
                {
                    _userDialogs.HideLoading();
                    _userDialogs.Toast("Successfully created a chat.");

                    // The new chat is sent to listeners under "ReloadChatPage" before this page is
                    // popped.
                    _messagingHub.BroadcastMessage("ReloadChatPage", chatData);
                    await _navigationService.PopPage(0);
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                // A missing user, centre or retailer value falls back to "N/A" in the error
                // details.
                var infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = (CentreName ?? "N/A"),
                    RetailerName = (RetailerName ?? "N/A"),
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                // Runs on every path, so the loading dialog is dismissed even after an error; on
                // success HideLoading has already run once.
                _userDialogs.HideLoading();
            }
        }

        async System.Threading.Tasks.Task ShowAuthenticationPage()
        {
            // The user must dismiss the alert before logout starts.
            await _userDialogs.AlertAsync(MessageUnauthenticated, TitleUnauthenticated);

            await ProcessUserLogout(_userLoginService);
        }
    }
}

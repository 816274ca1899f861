/*
 * Shows a chat screen with the current user's recent messages and adds new ones as they arrive.
 * The constructor gets its services from the app's host container, wires the hub's MessageReceived
 * callback, builds the XAML, then starts loading history without waiting for it. Every display
 * path creates a ChatView and adds it to ChatFrame on the main thread, so hub callbacks and async
 * continuations can call them from any thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.API.Interfaces;
using Cydarex.Managers;
using Cydarex.Managers.Interfaces;
using Cydarex.Models.ItemModels;
using Cydarex.Models.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : ContentPage
    {
        ChatManager _chatManager;
        IMessageHubManager _messageHubManager;
        IGraphQLService _graphQLService;
        IIdentityService _identityService;
        IAccountManager _accountManager;
        private long _userId;


        public ChatPage()
        {
            _chatManager = Startup.Host.Services.GetService(typeof(ChatManager)) as ChatManager;

            _messageHubManager = Startup.Host.Services.GetService(typeof(IMessageHubManager)) as IMessageHubManager;
            _accountManager = Startup.Host.Services.GetService(typeof(IAccountManager)) as IAccountManager;
            _identityService = Startup.Host.Services.GetService(typeof(IIdentityService)) as IIdentityService;
            _graphQLService = Startup.Host.Services.GetService(typeof(IGraphQLService)) as IGraphQLService;

            // Plain assignment replaces any earlier handler, so the most recently built ChatPage
            // is the one that receives hub messages.
            _messageHubManager.MessageReceived = this.OnMessageReceived;

            InitializeComponent();
            // The task is discarded so construction isn't held up; history appears once the
            // identity and chat calls finish.
            _= UpdateMessageList();
        }

        private async Task UpdateMessageList()
        {

            CurrentUser currentUser = await _identityService.CurrentUser();

            // Nullable Value throws when UserId is empty, which ends the load before the chat
            // request is made.
            this._userId = currentUser.UserId.Value;
            var messageList = await _chatManager.GetLastMessage(currentUser.BearerToken, new { UserId = currentUser.UserId.GetValueOrDefault() });

            // Pairs each message with whether its UserOne is the current user; the query runs
            // lazily inside the foreach.
            var items = from msg in messageList
                        let isMine = msg.UserOne.UserId == _userId
                        select (msg, isMine);

            foreach (var item in items)
            {
                this.AddMessage(item.msg, item.isMine);
            }
        }

        private void OnMessageReceived(ChatItemModel message)
        {
            // Messages from the hub are always treated as another user's.
            AddMessage(message, false);
        }

        public void AddMessage(ChatItemModel message, bool isMine)
        {
            // ChatFrame's children must change on the UI thread, and callers such as the hub
            // callback may run elsewhere.
            Device.BeginInvokeOnMainThread(() =>
            {
                var chatView = new ChatView();

                chatView.Title = message.Title;
                chatView.Message = message.Message;
                chatView.DateTimeText = String.Format("{0} {1}", message.SentDate.ToShortDateString(), message.SentDate.ToShortTimeString());

                this.ChatFrame.Children.Add(chatView);
            });
        }

        public void SendMessage(string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var chatView = new ChatView();
                chatView.Title = text;
                // There is no sent date here, so the timestamp uses the device's local current
                // time.
                chatView.DateTimeText = String.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());

                this.ChatFrame.Children.Add(chatView);

            });
        }
        public void SendMessage(ChatItemModel message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var chatView = new ChatView();
                chatView.Title = message.Title;
                chatView.Message = message.Message;
                chatView.DateTimeText = String.Format("{0} {1}", message.SentDate.ToShortDateString(), message.SentDate.ToShortTimeString());

                this.ChatFrame.Children.Add(chatView);
                
            });
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cydarex.Extensions;
using Cydarex.Models.ItemModels;
using Cydarex.Stubs;
using Cydarex.ViewModels;
using Plugin.LocalNotification;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>Chats, messages and live chat updates: user A in the app, user B through the server's GraphQL.</summary>
    public class ChatJobTests
    {
        const string CentreTeam = "2142d036-66e2-46cd-90d6-10926705665a", DeliveryBay = "efc7e913-039b-4bf1-9002-e76edf9e8150", WeeklyHelp = "2b46172f-8c60-4055-b537-53ed20e098b4";
        const string Grace = "grace.hall@riverside-centre.test", Ben = "ben.carter@pagequill.test";

        [Fact]
        public async Task Chats_ListSearchCreateRenameDeleteRefreshAndOffline()
        {
            await using var app = await OpenChats();
            Assert.Contains("| Centre Team | Yes, until Friday evening. |", app.WaitFor("| Delivery bay access |"));

            app.Type("Search", "escalator");
            app.Tap("SearchIconFont");
            app.WaitFor("The escalator by the coffee shop");
            app.Tap("The escalator by the coffee shop");
            app.WaitFor("Engineers are on their way");
            var list = (ListView)TextScreen.Find("ListViewMessageList");
            Until(() => (list.LastScrollTo?.Item as MessageItemModel)?.Content == "The escalator by the coffee shop is stopped again.");
            app.Tap("Back");
            Until(() => StandInConsole.Lines.Count(l => l == "Loading: Searching...") == 2 && Acr.UserDialogs.UserDialogs.LoadingTitle == null);
            app.Tap("DeleteIconFont");

            app.WaitFor("| Delivery bay access |");
            app.Tap("Write");
            app.WaitFor("e.g Report an issue");
            app.Type("e.g Report an issue", "Lift out of order");
            app.Tap("Create Chat");
            app.WaitFor("| Lift out of order | No messages yet");
            TextScreen.LongPress("Lift out of order");
            app.WaitFor("Choose action:");
            app.Tap("Edit");
            app.WaitFor("Enter new chat title:");
            app.Type("input", "Lift broken");
            app.Tap("Cancel");
            TextScreen.LongPress("Lift out of order");
            app.WaitFor("Choose action:");
            app.Tap("Edit");
            app.WaitFor("Enter new chat title:");
            app.Type("input", "Lift repaired");
            app.Tap("Ok");
            app.WaitFor("| Lift repaired | No messages yet");
            Assert.Single(StandInConsole.Lines, l => l == "Loading: Updating...");
            TextScreen.LongPress("Lift repaired");
            app.WaitFor("Choose action:");
            app.Tap("Delete");
            Until(() => !app.Screen.Contains("Lift repaired"));
            lock (app.Server.Store.Sync)
            {
                Assert.DoesNotContain(app.Server.Store.Chats, c => c.Title.StartsWith("Lift"));
                app.Server.Store.Chats.First(c => c.ChatId == CentreTeam).Title = "Centre Team News";
            }

            TextScreen.Refresh();
            app.WaitFor("| Centre Team News |");
            app.Tap("Back");
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            app.WaitFor("Daily Sales");
            app.Tap("Messages");
            Assert.Contains("| Delivery bay access |", app.WaitFor("| Centre Team News |"));
        }

        [Fact]
        public async Task Messages_ShowEarlierSendTextAndPhotoReceiptsReplyAndOfflineQueue()
        {
            await using var app = await OpenChats();
            app.WaitFor("| Centre Team |");
            app.Tap("Centre Team");
            app.WaitFor("Yes, until Friday evening.");
            Until(() => StoreMessage(app, "Yes, until Friday evening.").Seen);
            lock (app.Server.Store.Sync)
                Assert.NotNull(app.Server.Store.Chats.First(c => c.ChatId == CentreTeam).MemberList.First(m => m.Sub == Sub(app, AppSession.DailyUser)).LastSeenReceipt);
            app.Tap("View previous messages");
            app.WaitFor("Welcome to the Centre Team chat.");

            app.Type("Write a message", "Hello from Anna");
            app.Tap("Send");
            app.WaitFor("Me | Hello from Anna |");
            Assert.Contains("Hello from Anna", await AsUser(app, Ben, $"query {{ getEarlierMessages(ChatId: \"{CentreTeam}\", QueryTimestamp: \"{DateTime.UtcNow.AddMinutes(1):o}\", NextToken: \"\") {{ items {{ Content }} }} }}"));

            var photo = Path.Combine(app.AppData, "shop.png");
            using (var bitmap = new SKBitmap(3000, 2000))
            {
                bitmap.Erase(SKColors.Teal);
                File.WriteAllBytes(photo, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            MediaPicker.QueueFile(photo);
            app.Tap("Photo");
            app.Tap("Select Photo");
            app.WaitFor("Remove image");
            app.Tap("Send");
            app.WaitFor("View image");
            byte[] uploaded;
            lock (app.Server.Store.Sync)
                uploaded = app.Server.Store.Files.Single(f => f.Key.StartsWith("chats/" + CentreTeam + "/")).Value;
            using (var shrunk = SKBitmap.Decode(uploaded))
                Assert.Equal((1024, 683), (shrunk.Width, shrunk.Height));

            app.Tap("Back");
            app.WaitFor("| Delivery bay access |");
            app.Tap("Delivery bay access");
            app.WaitFor("Was your delivery issue resolved?");
            app.Tap("Yes");
            Until(() => StoreMessage(app, "Was your delivery issue resolved?").Reply == "Yes");

            Connectivity.SetNetworkAccess(NetworkAccess.None);
            Until(() => UiThread.Invoke(() => ((PageViewModelBase)TextScreen.CurrentPage.BindingContext).IsNetworkOffline));
            app.Type("Write a message", "Queued one");
            app.Tap("Send");
            app.WaitFor("Me | Queued one |");
            app.Type("Write a message", "Queued two");
            app.Tap("Send");
            app.WaitFor("Me | Queued two | Today");
            Assert.Null(StoreMessage(app, "Queued one"));
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            Until(() => StoreMessage(app, "Queued one") != null && StoreMessage(app, "Queued two") != null);
            Assert.DoesNotContain(LocalNotificationCenter.Shown, n => n.Description.Contains("Hello from Anna"));
        }

        [Fact]
        public async Task Messages_StaffCardApproval_ShowsThePhotoAndHidesTheInput()
        {
            await using var app = await OpenChats(Grace, "Centre1!");
            app.WaitFor("| Staff Card Approvals |");
            app.Tap("Staff Card Approvals");
            var screen = app.WaitFor("View image");
            Assert.Contains("[image stream]", screen);
            Assert.DoesNotContain("Write a message", screen);
        }

        [Fact]
        public async Task LiveUpdates_RenameAddDeleteAndMessagesFromAnotherUser_UpdateThePagesAndNotify()
        {
            await using var app = await OpenChats();
            app.WaitFor("| Delivery bay access |");

            await AsGrace(app, $"editChat(ChatId: \"{DeliveryBay}\", ChatName: \"North bay access\")");
            app.WaitFor("| North bay access |");
            app.Server.Store.AddUserToChat(WeeklyHelp, Sub(app, AppSession.DailyUser));
            app.WaitFor("| Weekly turnover help |");
            await AsGrace(app, $"deleteChat(ChatId: \"{WeeklyHelp}\")");
            Until(() => !app.Screen.Contains("Weekly turnover help"));

            app.Tap("Centre Team");
            app.WaitFor("Yes, until Friday evening.");
            await AsGrace(app, $"sendMessage2(ChatId: \"{CentreTeam}\", MessageType: Text, Content: \"The lift is fixed\")");
            app.WaitFor("The lift is fixed | Today");
            app.Tap("Back");
            app.WaitFor("| Centre Team | The lift is fixed");
            app.Tap("Back");
            app.WaitFor("Daily Sales");
            app.Restart(); // the signed-in launch opens the subscriptions again
            app.WaitFor("> 9 days");
            await AsGrace(app, $"sendMessage2(ChatId: \"{CentreTeam}\", MessageType: Text, Content: \"Lift closed again\")");
            Until(() => LocalNotificationCenter.Shown.Any(n => n.Title == "Centre Team" && n.Description.Contains("Lift closed again")));
            var shown = LocalNotificationCenter.Shown.Select(n => n.Title + ": " + n.Description).ToList();
            Assert.Contains(shown, n => n.StartsWith("North bay access: ") && n.Contains("Chat title is updated."));
            Assert.Contains(shown, n => n.StartsWith("Weekly turnover help: ") && n.Contains("You have been added to a new conversation."));
            Assert.Contains(shown, n => n.Contains("A chat has has been deleted."));

            // signed out and in again in the same process: the subscriptions are replaced, so a message notifies once
            app.Tap("Staff Card");
            app.WaitForPage("Staff Card");
            app.Tap("Sign out");
            app.Tap("Ok");
            app.SignIn();
            app.WaitFor("> 9 days");
            await AsGrace(app, $"sendMessage2(ChatId: \"{CentreTeam}\", MessageType: Text, Content: \"Lift open again\")");
            Until(() => LocalNotificationCenter.Shown.Any(n => n.Description.Contains("Lift open again")));
            Thread.Sleep(2000);
            Assert.Single(LocalNotificationCenter.Shown, n => n.Description.Contains("Lift open again"));
        }

        [Fact]
        public void MessageStatus_FollowsSentDeliveredSeen_AndASeenMessageCountsAsSeen()
        {
            string Status(bool sent, bool delivered, bool seen) => new MessageItemModel { Sent = sent, Delivered = delivered, Seen = seen }.Status;
            Assert.Equal("Not Sent", Status(false, false, false));
            Assert.Equal("Sent", Status(true, false, false));
            Assert.Equal("Delivered", Status(true, true, false));
            Assert.Equal("Seen", Status(true, true, true));
            Assert.Equal("Seen", Status(true, false, true));
        }

        [Fact]
        public void StaffCardApproval_IsAMessageOfThreePartsStartingWithStaffCard()
        {
            Assert.True(new MessageData { Content = "StaffCard|a6866dc0|9f1c" }.IsMessageForStaffcard());
            Assert.False(new MessageData { Content = "StaffCard|a6866dc0" }.IsMessageForStaffcard());
            Assert.False(new MessageData { Content = "Staff card|a|b" }.IsMessageForStaffcard());
            Assert.False(new MessageData().IsMessageForStaffcard());
            Assert.True(new[] { new MessageItemModel { Content = "Hi" }, new MessageItemModel { Content = "StaffCard|u|i" } }.IsMessageListHasStaffCardApproval());
            Assert.False(new[] { new MessageItemModel { Content = "Hi" } }.IsMessageListHasStaffCardApproval());
        }

        static async Task<AppSession> OpenChats(string email = AppSession.DailyUser, string password = AppSession.DailyPassword)
        {
            var app = await AppSession.StartAsync();
            app.SignIn(email, password);
            app.WaitFor("Document for consent");
            app.Tap("Continue");
            app.WaitFor("Messages");
            app.Tap("Messages");
            return app;
        }

        static string Sub(AppSession app, string email) => app.Server.Store.UserByEmail(email).Sub;

        static Server.Message StoreMessage(AppSession app, string content)
        {
            lock (app.Server.Store.Sync)
                return app.Server.Store.Messages.FirstOrDefault(m => m.Content == content);
        }

        /// <summary>User B's call, made straight to the server's GraphQL as that user.</summary>
        static Task<string> AsGrace(AppSession app, string mutation) => AsUser(app, Grace, "mutation { " + mutation + " { ChatId } }");

        static async Task<string> AsUser(AppSession app, string email, string query)
        {
            var result = await app.Server.GraphQL.ExecuteAsync(query, null, null, app.Server.Store.UserByEmail(email), default);
            Assert.Null(result.Errors);
            return app.Server.GraphQL.Serializer.Serialize(result);
        }

        static void Until(Func<bool> condition, int seconds = 40)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("The condition was not met within " + seconds + " s.");
                Thread.Sleep(100);
            }
        }
    }
}

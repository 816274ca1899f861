/*
 * Contract for the app's GraphQL calls in three groups: queries read footfall, reports, presigned
 * URLs, documents, happiness questions, news feed, chats, messages, events, discounts, emergency
 * alerts and documents needing consent; mutations create, edit or delete chats, send messages and
 * receipts, set message status, add event responses and confirm consent; subscriptions cover sent
 * messages, chat membership changes, and chat edits and deletions.
 */
using Cydarex.Models.ItemModels;
using Cydarex.Webservice.Contracts.GraphQL;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cydarex.Models.Entities;
using DocumentsLinksModel = Cydarex.Models.ItemModels.DocumentsLinksModel;
using EventsModel = Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Managers
{
    public interface IGraphQLManager
    {
        Task<IEnumerable<FootfallSummaryListData>> QueryFootfallSummaryData(string retailerGuid);
        Task<ObservableCollection<RetailerReportsData>> QueryRetailerReportsData();
        Task<string> QueryPresignedUrlData(string key);
        Task<DocumentsLinksModel.CentreDocumentsLinksData> QueryCenterDocumentsData(string centreGuid);
        Task<ActiveHappinessQuestionData> QueryActiveHappinessQuestionData(string centreGuid);
        /// <summary>
        /// Paged queries take a nextToken; only QueryDiscountsData gives it a default, null.
        /// </summary>
        Task<NewsFeedContract> QueryNewsFeedData(string centreGuid, string nextToken);
        Task<ChatsData> QueryAllChatData();
        Task<ChatsData> QueryChatDetailsData(string chatId);
        /// <summary>
        /// The earlier and later message queries take identical arguments: chat id, query timestamp
        /// and page token.
        /// </summary>
        Task<MessagesData> QueryEarlierMessageData(string chatId, string queryTimestamp, string nextToken);
        Task<MessagesData> QueryLaterMessageData(string chatId, string queryTimestamp, string nextToken);
        Task<List<SearchMessageData>> QuerySearchMessageData(string searchTerm);
        /// <summary>
        /// Both event queries take start and end date strings, a descending flag and a page token.
        /// </summary>
        Task<EventsModel.EventsData> QueryEventsData(string startDate, string endDate, bool decending, string nextToken);
        Task<EventsModel.EventsData> QueryThumbedEventsData(string startDate, string endDate, bool decending, string nextToken);
        Task<ObservableCollection<EventsModel.EventResponseData>> QueryEventResponseData(string eventId);
        Task<DiscountsData> QueryDiscountsData(string nextToken = null);
        Task<EmergencyAlertsData> QueryEmergencyAlertsData();
        Task<DocumentForConsentEntity> QueryDocumentsRequiringConsent();

        Task<SaveHappinessQuestionData> CreateHappinessQuestionData(string response, string centreGuid);
        Task<ChatData> CreateChatData(string title);
        Task<UpdateChatData> EditChatData(string chatId, string chatName);
        Task<DeleteChatData> DeleteChatData(string chatId);
        Task<MessageData> SendMessageData(string chatId, string messageType, string content);
        /// <summary>
        /// Message status is set either by chat id and timestamp, or by chat id and message id with
        /// a selected option.
        /// </summary>
        Task<MessageData> SetMessageStatusData(string chatId, string timestamp, string status);
        Task<ReceiptData> SendMessageReceiptData(string chatId, string messageId, string status);
        Task<EventsModel.EventResponseData> AddCommentEventData(string eventId, string response);
        Task<EventsModel.EventResponseData> AddStarEventData(string eventId, string response);
        Task<EventsModel.EventResponseData> AddThumbEventData(string eventId, string response);
        Task ConfirmDocumentConsent(string documentKey);

        /// <summary>
        /// Each subscribe member takes no arguments and returns a bare Task, so received data
        /// cannot come back through its result.
        /// </summary>
        Task SubscribeToSendMessage();
        Task SubscribeToAddUserToChat();
        Task SubscribeToDeleteUserFromChat();
        Task SubscribeToChatEdited();
        Task SubscribeToChatDeleted();
        Task<MessageData> SetMessageStatusDataOnOptionSelected(string chatId, string messageId, string selectedOption, string status);
    }
}

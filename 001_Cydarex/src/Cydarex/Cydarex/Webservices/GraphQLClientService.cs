/*
 * Sends GraphQL queries and mutations over HTTP and keeps websocket subscriptions open for chat
 * events, turning each pushed event into a messaging hub broadcast and a local notification. Each
 * request method builds its own client, sends once, copies Data into a GraphQLResponseEntity and
 * rethrows any failure or server error as GraphQLClientException. Each subscription method builds
 * a client whose websocket endpoint carries a base64 JSON header of host and token, opens the
 * socket, subscribes with a fixed query, and stores the subscription and client under the method's
 * name, disposing any earlier pair under that name. Pushed data is reserialized to JSON, parsed
 * into a typed entity and handed to an Initialize…Notification method. New messages also call
 * QueryChatDetailsData, which needs a non-empty access token and otherwise throws
 * UnAuthorizedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Managers;
using Cydarex.Models.Entities;
using Cydarex.Models.Entities.MessagesEntity;
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Cydarex.Utitlities;
using Xamarin.Forms;

namespace Cydarex.Webservices
{
    /// <summary>
    /// Serves two paths that share no state: per-call HTTP requests that take the caller's token,
    /// and long-lived subscriptions whose token is captured when each one is started.
    /// </summary>
    public class GraphQLClientService : IGraphQLClientService
    {
        private readonly IEnvironmentConfiguration _config;
        private readonly IUserInfoManager _userInfoManager;
        private readonly IMessagingHub _messagingHub;
        private readonly IPollyService _pollyService;
        private readonly ILocalNotificationService _localNotificationService;
        private readonly ITokenStorageService _tokenStorageService;
        private readonly IAuthenticationManager _authenticationManager;

        /// <summary>
        /// Static, so it is shared by every instance; each subscription method overwrites it, so it
        /// points at the client of the subscription started last, while each client's lifetime is
        /// owned by its entry in _subscriptions.
        /// </summary>
        private static GraphQLHttpClient _graphQLClient;
        /// <summary>
        /// Overwritten by every subscription method just before being stored in _subscriptions, so
        /// it holds only the handle from the latest call.
        /// </summary>
        private IDisposable _subscription;
        /// <summary>
        /// Keyed by nameof of the subscription method, so there is at most one live subscription
        /// and client per event kind; disposing an entry closes both its stream and its client.
        /// </summary>
        private readonly Dictionary<string, IDisposable> _subscriptions = new Dictionary<string, IDisposable>();

        /// <summary>
        /// Filled by QueryChatDetailsData with the stored ID token and then sent as the
        /// Authorization header of the chat details query.
        /// </summary>
        private string _token;

        /// <summary>
        /// Only stores the dependencies; no connection is opened until a request or subscription
        /// method is called.
        /// </summary>
        public GraphQLClientService(
            IEnvironmentConfiguration config,
            IUserInfoManager userInfoManager,
            IMessagingHub messagingHub,
            IPollyService pollyService,
            ITokenStorageService tokenStorageService,
            IAuthenticationManager authenticationManager,
            ILocalNotificationService localNotificationService)
        {
            _config = config;
            _userInfoManager = userInfoManager;
            _messagingHub = messagingHub;
            _pollyService = pollyService;
            _tokenStorageService = tokenStorageService;
            _authenticationManager = authenticationManager;
            _localNotificationService = localNotificationService;
        }

        #region GraphQLQuery

        /// <summary>
        /// Sends one query and returns its Data. Every failure path ends in GraphQLClientException
        /// with only the message kept, so callers can catch that one type but lose the original
        /// exception type and stack.
        /// </summary>
        public async Task<GraphQLResponseEntity> GraphQLQuery(string token, GraphQLRequest queryRequest)
        {
            var graphQLResponse = new GraphQLResponseEntity();
            try
            {
                // A new client is created and disposed for each call, so no headers or connections
                // carry over from one request to the next.
                using (var graphQLClient = new GraphQLHttpClient(_config.GraphQLClientBaseUrl, new NewtonsoftJsonSerializer()))
                {
                    // The token is sent exactly as given, with no scheme prefix added, so the
                    // caller must pass the full header value the server expects.
                    graphQLClient.HttpClient.DefaultRequestHeaders.Add("Authorization", token);

                    var response = await graphQLClient.SendQueryAsync<object>(queryRequest);

                    var jsonResponse = JsonConvert.SerializeObject(response);

                    // Data is copied before the error check, but if Errors is set the method
                    // throws below, so callers never receive partial data together with errors.
                    if (response.Data != null)
                        graphQLResponse.Data = response.Data;

                    // Only the first error's message is kept; any later errors in the response are
                    // dropped.
                    if (response.Errors != null)
                        throw new GraphQLClientException(response.Errors.FirstOrDefault().Message.ToString());
                }
            }
            catch (Exception ex)
            {
                // Also catches the GraphQLClientException thrown just above and wraps it again,
                // keeping the same message.
                throw new GraphQLClientException(ex.Message);
            }

            return graphQLResponse;
        }

        #endregion GraphQLQuery

        #region GraphQLMutationCreate

        /// <summary>
        /// Same flow as GraphQLQuery but sent through SendMutationAsync; the result depends only on
        /// the mutation text in queryRequest.
        /// </summary>
        public async Task<GraphQLResponseEntity> GraphQLMutationCreate(string token, GraphQLRequest queryRequest)
        {
            var graphQLResponse = new GraphQLResponseEntity();
            try
            {
                using (var graphQLClient = new GraphQLHttpClient(_config.GraphQLClientBaseUrl, new NewtonsoftJsonSerializer()))
                {
                    graphQLClient.HttpClient.DefaultRequestHeaders.Add("Authorization", token);

                    var response = await graphQLClient.SendMutationAsync<object>(queryRequest);

                    var jsonResponse = JsonConvert.SerializeObject(response);

                    if (response.Data != null)
                        graphQLResponse.Data = response.Data;

                    if (response.Errors != null)
                        throw new GraphQLClientException(response.Errors.FirstOrDefault().Message.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new GraphQLClientException(ex.Message);
            }

            return graphQLResponse;
        }

        #endregion GraphQLMutationCreate

        #region GraphQLMutationUpdate

        /// <summary>
        /// Same body as GraphQLMutationCreate; the method name is the only difference, and the
        /// mutation text in queryRequest decides what changes on the server.
        /// </summary>
        public async Task<GraphQLResponseEntity> GraphQLMutationUpdate(string token, GraphQLRequest queryRequest)
        {
            var graphQLResponse = new GraphQLResponseEntity();
            try
            {
                using (var graphQLClient = new GraphQLHttpClient(_config.GraphQLClientBaseUrl, new NewtonsoftJsonSerializer()))
                {
                    graphQLClient.HttpClient.DefaultRequestHeaders.Add("Authorization", token);

                    var response = await graphQLClient.SendMutationAsync<object>(queryRequest);

                    var jsonResponse = JsonConvert.SerializeObject(response);

                    if (response.Data != null)
                        graphQLResponse.Data = response.Data;

                    if (response.Errors != null)
                        throw new GraphQLClientException(response.Errors.FirstOrDefault().Message.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new GraphQLClientException(ex.Message);
            }

            return graphQLResponse;
        }

        #endregion GraphQLMutationUpdate

        #region GraphQLMutationDelete

        /// <summary>
        /// Same body as GraphQLMutationCreate; what is deleted is decided entirely by the mutation
        /// text and variables in queryRequest.
        /// </summary>
        public async Task<GraphQLResponseEntity> GraphQLMutationDelete(string token, GraphQLRequest queryRequest)
        {
            var graphQLResponse = new GraphQLResponseEntity();
            try
            {
                using (var graphQLClient = new GraphQLHttpClient(_config.GraphQLClientBaseUrl, new NewtonsoftJsonSerializer()))
                {
                    graphQLClient.HttpClient.DefaultRequestHeaders.Add("Authorization", token);

                    var response = await graphQLClient.SendMutationAsync<object>(queryRequest);

                    var jsonResponse = JsonConvert.SerializeObject(response);

                    if (response.Data != null)
                        graphQLResponse.Data = response.Data;

                    if (response.Errors != null)
                        throw new GraphQLClientException(response.Errors.FirstOrDefault().Message.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new GraphQLClientException(ex.Message);
            }

            return graphQLResponse;
        }

        #endregion GraphQLMutationDelete

        #region GraphQLSubscriptionToSendMessage

        /// <summary>
        /// Opens a websocket for new chat messages and routes each pushed message to
        /// ParseSubscriptionSendMessageData. Exceptions from building or opening the connection
        /// escape to the caller, since nothing here catches them; calling it again replaces the
        /// earlier connection for this event.
        /// </summary>
        public async Task GraphQLSubscriptionToSendMessage(string token)
        {
            // The HTTP endpoint is built from the host name in config, so that setting must be a
            // bare host such as "example.host" with no scheme or path.
            _graphQLClient = new GraphQLHttpClient("https://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql", new NewtonsoftJsonSerializer());

            // The same header object is used twice: base64-encoded in the websocket URL below and
            // passed as the authorization extension on each request.
            var appSyncHeader = new AppSyncHeader
            {
                Host = _config.GraphQLSubscriptionClientBaseUrl,
                Authorization = token
            };

            // For Host "example.host" and Authorization "abc" this encodes the UTF-8 bytes of
            // {"host":"example.host","authorization":"abc"} as base64.
            var header = appSyncHeader.ToBase64String();

            // The header is appended to the realtime URL as a query parameter together with a
            // fixed payload parameter; the token is baked in here, so a new token needs a new call
            // to this method.
            _graphQLClient.Options.WebSocketEndPoint = new Uri("wss://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql/realtime?header=" + header + "&payload=e30=");

            // Every request this client sends is wrapped so that it carries the Authorization
            // header, the original request serialized as "data" and the header object as
            // "extensions"; the token is captured by the closure.
            _graphQLClient.Options.PreprocessRequest = (req, client) =>
            {
                var request = new AuthorizedAppSyncHttpRequest(req, token);

                request["data"] = JsonConvert.SerializeObject(req);
                request["extensions"] = new { authorization = appSyncHeader };

                return Task.FromResult<GraphQLHttpRequest>(request);
            };

            // The socket is opened here, before the stream is created, and any failure to connect
            // propagates out of this method.
            await _graphQLClient.InitializeWebsocketConnection();

            Console.WriteLine("Initialized a web socket connection for SubscriptionToSendMessage.");

            // The @include(if: false) directive drops ChatUserIds from the selection, so the
            // server never sends it.
            var query = @"subscription {
                  subscribeToSendMessage2 {
                    ChatId 
                    Timestamp
                    FromUserId
                    FromAdmin
                    Content
                    MessageType
                    Sent
                    Delivered
                    Seen
                    MessageId
                    ChatUserIds @include(if: false)
                    CentreGuid
                    Options                    
                    Replied
                    Reply
                  }
                }";

            var request = new GraphQLRequest
            {
                Query = query
            };

            // Errors raised while the stream connects are only written to the console; they do not
            // reach the caller.
            var subscriptionStream = _graphQLClient.CreateSubscriptionStream<object>(request, ex => { Console.WriteLine(ex); });

            // Each event's Data is turned back into a JSON string and parsed into a typed entity;
            // stream errors and completion are only logged, and the handler runs on whatever
            // thread the stream delivers on.
            _subscription = subscriptionStream.Subscribe(response => ParseSubscriptionSendMessageData(JsonConvert.SerializeObject(response.Data)), exception => {

                Console.WriteLine(exception);

            }, () => Console.WriteLine("Subscribed to send message."));

            // Disposes the subscription and client from any earlier call for this event, so
            // repeated calls leave one open socket per event kind; the new one is already
            // connected when the old one is closed.
            _subscriptions.GetValueOrDefault(nameof(GraphQLSubscriptionToSendMessage))?.Dispose();
            // CompositeDisposable ties the subscription and its client together so one Dispose
            // closes both.
            _subscriptions[nameof(GraphQLSubscriptionToSendMessage)] = new CompositeDisposable(_subscription, _graphQLClient);
        }

        #endregion GraphQLSubscriptionToSendMessage

        #region GraphQLSubscriptionAddUserToChat

        /// <summary>
        /// Same connection setup as GraphQLSubscriptionToSendMessage; only the subscription query,
        /// the parser and the dictionary key differ.
        /// </summary>
        public async Task GraphQLSubscriptionAddUserToChat(string token)
        {
            _graphQLClient = new GraphQLHttpClient("https://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql", new NewtonsoftJsonSerializer());

            var appSyncHeader = new AppSyncHeader
            {
                Host = _config.GraphQLSubscriptionClientBaseUrl,
                Authorization = token
            };

            var header = appSyncHeader.ToBase64String();

            _graphQLClient.Options.WebSocketEndPoint = new Uri("wss://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql/realtime?header=" + header + "&payload=e30=");

            _graphQLClient.Options.PreprocessRequest = (req, client) =>
            {
                var request = new AuthorizedAppSyncHttpRequest(req, token);

                request["data"] = JsonConvert.SerializeObject(req);
                request["extensions"] = new { authorization = appSyncHeader };

                return Task.FromResult<GraphQLHttpRequest>(request);
            };

            await _graphQLClient.InitializeWebsocketConnection();

            Console.WriteLine("Initialized a web socket connection for SubscriptionAddUserToChat.");

            // Selects the full chat-member row; the same field list is used by the delete-user
            // subscription.
            var query = @"subscription {
                  subscribeToAddUserToChat {
                    ChatId
                    UserId
                    Email
                    PhoneNumber
                    Title
                    UserName
                    IsAdmin
                    LastChange
                    Created
                    CentreGuid
                    ChatType
                    RetailerName
                    LastDeliveryReceipt
                    LastSeenReceipt
                    GroupId
                    IsCreator
                  }
                }";

            var request = new GraphQLRequest
            {
                Query = query
            };

            var subscriptionStream = _graphQLClient.CreateSubscriptionStream<object>(request, ex => { Console.WriteLine(ex); });

            // Hands each pushed chat row to ParseSubscriptionAddChatData on the stream's thread.
            _subscription = subscriptionStream.Subscribe(response => ParseSubscriptionAddChatData(JsonConvert.SerializeObject(response.Data)), exception => {

                Console.WriteLine(exception);

            }, () => Console.WriteLine("Subscribed to add user to chat."));

            // Replaces only the add-user entry; subscriptions for other events stay open.
            _subscriptions.GetValueOrDefault(nameof(GraphQLSubscriptionAddUserToChat))?.Dispose();
            _subscriptions[nameof(GraphQLSubscriptionAddUserToChat)] = new CompositeDisposable(_subscription, _graphQLClient);
        }

        #endregion GraphQLSubscriptionAddUserToChat

        #region GraphQLSubscriptionDeleteUserFromChat

        /// <summary>
        /// Same connection setup as GraphQLSubscriptionToSendMessage; only the subscription query,
        /// the parser and the dictionary key differ.
        /// </summary>
        public async Task GraphQLSubscriptionDeleteUserFromChat(string token)
        {
            _graphQLClient = new GraphQLHttpClient("https://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql", new NewtonsoftJsonSerializer());

            var appSyncHeader = new AppSyncHeader
            {
                Host = _config.GraphQLSubscriptionClientBaseUrl,
                Authorization = token
            };

            var header = appSyncHeader.ToBase64String();

            _graphQLClient.Options.WebSocketEndPoint = new Uri("wss://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql/realtime?header=" + header + "&payload=e30=");

            _graphQLClient.Options.PreprocessRequest = (req, client) =>
            {
                var request = new AuthorizedAppSyncHttpRequest(req, token);

                request["data"] = JsonConvert.SerializeObject(req);
                request["extensions"] = new { authorization = appSyncHeader };

                return Task.FromResult<GraphQLHttpRequest>(request);
            };

            await _graphQLClient.InitializeWebsocketConnection();

            Console.WriteLine("Initialized a web socket connection for SubscriptionDeleteUserFromChat.");

            var query = @"subscription {
                  subscribeToDeleteUserFromChat {
                    ChatId
                    UserId
                    Email
                    PhoneNumber
                    Title
                    UserName
                    IsAdmin
                    LastChange
                    Created
                    CentreGuid
                    ChatType
                    RetailerName
                    LastDeliveryReceipt
                    LastSeenReceipt
                    GroupId
                    IsCreator
                  }
                }";

            var request = new GraphQLRequest
            {
                Query = query
            };

            var subscriptionStream = _graphQLClient.CreateSubscriptionStream<object>(request, ex => { Console.WriteLine(ex); });

            // Hands each pushed chat row to ParseSubscriptionDeleteChatData on the stream's
            // thread.
            _subscription = subscriptionStream.Subscribe(response => ParseSubscriptionDeleteChatData(JsonConvert.SerializeObject(response.Data)), exception => {

                Console.WriteLine(exception);

            }, () => Console.WriteLine("Subscribed to delete user from chat."));

            // Replaces only the delete-user entry; subscriptions for other events stay open.
            _subscriptions.GetValueOrDefault(nameof(GraphQLSubscriptionDeleteUserFromChat))?.Dispose();
            _subscriptions[nameof(GraphQLSubscriptionDeleteUserFromChat)] = new CompositeDisposable(_subscription, _graphQLClient);
        }
        #endregion GraphQLSubscriptionDeleteUserFromChat

        #region GraphQLSubscriptionToChatEdited

        /// <summary>
        /// Same connection setup as GraphQLSubscriptionToSendMessage; only the subscription query,
        /// the parser and the dictionary key differ.
        /// </summary>
        public async Task GraphQLSubscriptionToChatEdited(string token)
        {
            _graphQLClient = new GraphQLHttpClient("https://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql", new NewtonsoftJsonSerializer());

            var appSyncHeader = new AppSyncHeader
            {
                Host = _config.GraphQLSubscriptionClientBaseUrl,
                Authorization = token
            };

            var header = appSyncHeader.ToBase64String();

            _graphQLClient.Options.WebSocketEndPoint = new Uri("wss://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql/realtime?header=" + header + "&payload=e30=");

            _graphQLClient.Options.PreprocessRequest = (req, client) =>
            {
                var request = new AuthorizedAppSyncHttpRequest(req, token);

                request["data"] = JsonConvert.SerializeObject(req);
                request["extensions"] = new { authorization = appSyncHeader };

                return Task.FromResult<GraphQLHttpRequest>(request);
            };

            await _graphQLClient.InitializeWebsocketConnection();

            Console.WriteLine("Initialized a web socket connection for SubscriptionToChatEdited.");

            // UserId is excluded by @include(if: false), so events carry only the centre, the chat
            // id and the new chat name.
            var query = @"subscription {
                  subscribeToChatEdited {
                    CentreGuid
                    ChatId
                    UserId @include(if: false)
                    ChatName
                  }
                }";

            var request = new GraphQLRequest
            {
                Query = query
            };

            var subscriptionStream = _graphQLClient.CreateSubscriptionStream<object>(request, ex => { Console.WriteLine(ex); });

            _subscription = subscriptionStream.Subscribe(response => ParseSubscriptionEditedChatData(JsonConvert.SerializeObject(response.Data)), exception => {

                Console.WriteLine(exception);

            }, () => Console.WriteLine("Subscribed to chat edited."));

            // Replaces only the chat-edited entry; subscriptions for other events stay open.
            _subscriptions.GetValueOrDefault(nameof(GraphQLSubscriptionToChatEdited))?.Dispose();
            _subscriptions[nameof(GraphQLSubscriptionToChatEdited)] = new CompositeDisposable(_subscription, _graphQLClient);
        }
        #endregion GraphQLSubscriptionToChatEdited

        #region GraphQLSubscriptionToChatDeleted

        /// <summary>
        /// Same connection setup as GraphQLSubscriptionToSendMessage; only the subscription query,
        /// the parser and the dictionary key differ.
        /// </summary>
        public async Task GraphQLSubscriptionToChatDeleted(string token)
        {
            _graphQLClient = new GraphQLHttpClient("https://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql", new NewtonsoftJsonSerializer());

            var appSyncHeader = new AppSyncHeader
            {
                Host = _config.GraphQLSubscriptionClientBaseUrl,
                Authorization = token
            };

            var header = appSyncHeader.ToBase64String();

            _graphQLClient.Options.WebSocketEndPoint = new Uri("wss://" + _config.GraphQLSubscriptionClientBaseUrl + "/graphql/realtime?header=" + header + "&payload=e30=");

            _graphQLClient.Options.PreprocessRequest = (req, client) =>
            {
                var request = new AuthorizedAppSyncHttpRequest(req, token);

                request["data"] = JsonConvert.SerializeObject(req);
                request["extensions"] = new { authorization = appSyncHeader };

                return Task.FromResult<GraphQLHttpRequest>(request);
            };

            await _graphQLClient.InitializeWebsocketConnection();

            Console.WriteLine("Initialized a web socket connection for SubscriptionToChatDeleted.");

            // UserId is excluded by @include(if: false), so events identify the deleted chat only
            // by centre and chat id.
            var query = @"subscription {
                  subscribeToChatDeleted {
                    CentreGuid
                    ChatId
                    UserId @include(if: false)
                  }
                }";

            var request = new GraphQLRequest
            {
                Query = query
            };

            var subscriptionStream = _graphQLClient.CreateSubscriptionStream<object>(request, ex => { Console.WriteLine(ex); });

            _subscription = subscriptionStream.Subscribe(response => ParseSubscriptionDeletedChatData(JsonConvert.SerializeObject(response.Data)), exception => {

                Console.WriteLine(exception);

            }, () => Console.WriteLine("Subscribed to chat deleted."));

            // Replaces only the chat-deleted entry; subscriptions for other events stay open.
            _subscriptions.GetValueOrDefault(nameof(GraphQLSubscriptionToChatDeleted))?.Dispose();
            _subscriptions[nameof(GraphQLSubscriptionToChatDeleted)] = new CompositeDisposable(_subscription, _graphQLClient);
        }
        #endregion GraphQLSubscriptionToChatDeleted

        #region ParseSubscriptionSendMessageData

        /// <summary>
        /// Parses one pushed message and, if the payload is present, builds the notification on the
        /// main thread.
        /// </summary>
        void ParseSubscriptionSendMessageData(string response)
        {
            // Ignoring nulls leaves properties whose JSON value is null at their default values.
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var messageResponse = JsonConvert.DeserializeObject<SubscriptionMessageEntity>(response, jsonSettings);

            // The message sits under the entity's subscription property; when that property is
            // absent, the event is ignored.
            var messageData = messageResponse.SubscriptionMessageData;

            if (messageData != null)
            {
                // Copies the requested fields except CentreGuid into the MessageData that is
                // broadcast and used for the notification.
                var messageObj = new MessageData
                {
                    ChatId = messageData.ChatId,
                    Timestamp = messageData.Timestamp,
                    FromUserId = messageData.FromUserId,
                    FromAdmin = messageData.FromAdmin,
                    Content = messageData.Content,
                    MessageType = messageData.MessageType,
                    Sent = messageData.Sent,
                    Delivered = messageData.Delivered,
                    Seen = messageData.Seen,
                    MessageId = messageData.MessageId,
                    Options = messageData.Options,
                    Replied = messageData.Replied,
                    Reply = messageData.Reply
                };

                // The notification work is queued on the main thread and not awaited, so this
                // parser returns before the chat details query and notification run.
                Device.BeginInvokeOnMainThread(async () => {
                    await InitializeSendMessageNotification(messageObj);
                });
            }
        }

        #endregion ParseSubscriptionSendMessageData

        #region ParseSubscriptionAddChatData

        /// <summary>
        /// Parses one added-member event and raises the broadcast and notification directly on the
        /// stream's thread.
        /// </summary>
        void ParseSubscriptionAddChatData(string response)
        {
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var addToChatResponse = JsonConvert.DeserializeObject<SubscriptionAddToChatEntity>(response, jsonSettings);

            var data = addToChatResponse.SubscriptionChatData;

            if (data != null)
            {
                // CentreGuid, GroupId and IsCreator are requested but not copied into ChatData.
                var chatObj = new ChatData
                {
                    ChatId = data.ChatId,
                    UserId = data.UserId,
                    Email = data.Email,
                    PhoneNumber = data.PhoneNumber,
                    Title = data.Title,
                    UserName = data.UserName,
                    IsAdmin = data.IsAdmin,
                    LastChange = data.LastChange,
                    Created = data.Created,
                    ChatType = data.ChatType,
                    RetailerName = data.RetailerName,
                    LastDeliveryReceipt = data.LastDeliveryReceipt,
                    LastSeenReceipt = data.LastSeenReceipt
                };

                InitializeAddChatNotification(chatObj);
            }
        }
        #endregion ParseSubscriptionAddChatData

        #region ParseSubscriptionDeleteChatData

        /// <summary>
        /// Parses one removed-member event in the same way as ParseSubscriptionAddChatData, but
        /// routes it to the removal notification.
        /// </summary>
        void ParseSubscriptionDeleteChatData(string response)
        {
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var deleteFromChatResponse = JsonConvert.DeserializeObject<SubscriptionDeleteFromChatEntity>(response, jsonSettings);

            var data = deleteFromChatResponse.SubscriptionChatData;

            if (data != null)
            {
                // Same field copy as the add-member parser; CentreGuid, GroupId and IsCreator are
                // not carried over.
                var chatObj = new ChatData
                {
                    ChatId = data.ChatId,
                    UserId = data.UserId,
                    Email = data.Email,
                    PhoneNumber = data.PhoneNumber,
                    Title = data.Title,
                    UserName = data.UserName,
                    IsAdmin = data.IsAdmin,
                    LastChange = data.LastChange,
                    Created = data.Created,
                    ChatType = data.ChatType,
                    RetailerName = data.RetailerName,
                    LastDeliveryReceipt = data.LastDeliveryReceipt,
                    LastSeenReceipt = data.LastSeenReceipt
                };

                InitializeDeleteChatNotification(chatObj);
            }
        }
        #endregion ParseSubscriptionDeleteChatData

        #region ParseSubscriptionEditedChatData

        /// <summary>
        /// Parses one chat-rename event; the parsed UpdateChatData is passed on as is, with no
        /// copy.
        /// </summary>
        void ParseSubscriptionEditedChatData(string response)
        {
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var editedChatResponse = JsonConvert.DeserializeObject<SubscriptionEditedChatEntity>(response, jsonSettings);

            var data = editedChatResponse.EditedChatData;

            if (data != null)
            {
                InitializeEditedChatNotification(data);
            }
        }
        #endregion ParseSubscriptionEditedChatData

        #region ParseSubscriptionDeletedChatData

        /// <summary>
        /// Parses one chat-deleted event; the parsed DeleteChatData is passed on as is, with no
        /// copy.
        /// </summary>
        void ParseSubscriptionDeletedChatData(string response)
        {
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var deleteChatResponse = JsonConvert.DeserializeObject<SubscriptionDeletedChatEntity>(response, jsonSettings);

            var data = deleteChatResponse.DeletedChatData;

            if (data != null)
            {
                InitializeDeletedChatNotification(data);
            }
        }
        #endregion ParseSubscriptionDeletedChatData

        #region InitializeSendMessageNotification

        /// <summary>
        /// Builds the text, title and sender label for a new message, broadcasts it to pages and,
        /// unless it is the user's own message or a staff card message, shows a local notification.
        /// </summary>
        async Task InitializeSendMessageNotification(MessageData messageData)
        {
            var chatId = messageData.ChatId;

            string content = string.Empty;

            // The type is compared by exact, case-sensitive match with the enum member name; for
            // example "Video" gives "New video.", while any other type, including text, uses the
            // message content.
            if (messageData.MessageType.Equals(MessageUtils.MessageType.Image.ToString()))
            {
                content = "New image.";
            }
            else if (messageData.MessageType.Equals(MessageUtils.MessageType.Video.ToString()))
            {
                content = "New video.";
            }
            else if (messageData.MessageType.Equals(MessageUtils.MessageType.Attachment.ToString()))
            {
                content = "New attachment.";
            }
            else
            {
                content = messageData.Content;
            }

            // One chat details query per incoming message, run through the retry policy; an
            // UnAuthorizedException from it stops the broadcast and notification for this message.
            var chatData = await QueryChatDetailsData(chatId);

            // Title comes from the first row of this chat, with "New Chat" when the query returns
            // no rows.
            string title = chatData?.Chats?.FirstOrDefault(x => x.ChatId == messageData.ChatId)?.Title ?? "New Chat";

            // This lookup matches the sender id with ordinal equality, while the user-name lookups
            // below ignore case.
            bool isAdmin = chatData?.Chats?.FirstOrDefault(x => x.UserId == messageData.FromUserId)?.IsAdmin ?? false;

            string username = string.Empty;

            // Label priority: "Admin" for an admin sender, "ChatBot" when the message has options,
            // the sender's own UserName, then the UserName on the chat's first row, then the raw
            // FromUserId, then "Other User".
            if (isAdmin)
            {
                username = "Admin";
            }
            else if (messageData.Options != null && messageData.Options.Count() > 0)
            {
                username = "ChatBot";
            }
            else if (!string.IsNullOrEmpty(chatData?.Chats?.FirstOrDefault(x => x.UserId.Equals(messageData.FromUserId, StringComparison.InvariantCultureIgnoreCase))?.UserName))
            {
                username = chatData?.Chats?.FirstOrDefault(x => x.UserId.Equals(messageData.FromUserId, StringComparison.InvariantCultureIgnoreCase))?.UserName;
            }
            else if (!string.IsNullOrEmpty(chatData?.Chats?.FirstOrDefault(x => x.ChatId == messageData.ChatId)?.UserName))
            {
                username = chatData?.Chats?.FirstOrDefault(x => x.ChatId == messageData.ChatId)?.UserName;
            }
            else if (!string.IsNullOrEmpty(messageData.FromUserId))
            {
                username = messageData.FromUserId;
            }
            else
            {
                username = "Other User";
            }

            // Every message is broadcast, including the user's own, before the checks that decide
            // on a notification.
            _messagingHub.BroadcastMessage("RecievedSubscriptionMessagePage", messageData);

            // Own messages are detected by comparing the sender id with the signed-in user's
            // UserName; a match shows no notification.
            if (messageData.FromUserId != _userInfoManager.UserInfo.UserName)
            {
                // Only text content can contain this marker, because images, videos and
                // attachments were replaced by fixed text above.
                if (!content.Contains("StaffCard|"))
                {
                    string message = LocalNotificationConstants.New_Message("New Message", username, content);
                    CreateMessagingNotification(title, message);
                }
            }
        }
        #endregion InitializeSendMessageNotification

        #region InitializeAddChatNotification

        /// <summary>
        /// Broadcasts the new chat row, then shows a notification titled with the chat's title.
        /// </summary>
        void InitializeAddChatNotification(ChatData chatData)
        {
            _messagingHub.BroadcastMessage("RecievedSubscriptionChatPage", chatData);

            // An exact title match on "Staff Card Approvals" selects the staff-card wording; any
            // other title gets the general wording.
            string message = chatData.Title == "Staff Card Approvals" ? "You have been added to a new conversation for approving Staff Card photographs." : "You have been added to a new conversation.";

            string updateMessage = LocalNotificationConstants.Update_Message(message);

            CreateMessagingNotification(chatData.Title, updateMessage);
        }
        #endregion InitializeAddChatNotification

        #region InitializeDeleteChatNotification

        /// <summary>
        /// Uses the same broadcast key as InitializeAddChatNotification, so listeners receive
        /// ChatData for both additions and removals under one message name.
        /// </summary>
        void InitializeDeleteChatNotification(ChatData chatData)
        {
            _messagingHub.BroadcastMessage("RecievedSubscriptionChatPage", chatData);

            // An exact title match on "Staff Card Approvals" selects the staff-card wording, as in
            // the add case.
            string message = chatData.Title == "Staff Card Approvals" ? "You have been removed to a conversation for approving Staff Card photographs." : "You have been removed to a conversation.";

            string updateMessage = LocalNotificationConstants.Update_Message(message);

            CreateMessagingNotification(chatData.Title, updateMessage);
        }
        #endregion InitializeDeleteChatNotification

        #region InitializeEditedChatNotification

        /// <summary>
        /// The notification is titled with the new chat name taken from the event.
        /// </summary>
        void InitializeEditedChatNotification(UpdateChatData chatData)
        {
            _messagingHub.BroadcastMessage("RecievedSubscriptionEditedChatPage", chatData);

            string message = "Chat title is updated.";

            string updateMessage = LocalNotificationConstants.Update_Message(message);

            CreateMessagingNotification(chatData.ChatName, updateMessage);
        }
        #endregion InitializeEditedChatNotification

        #region InitializeDeletedChatNotification

        /// <summary>
        /// The event carries no chat name, so a fixed title is used.
        /// </summary>
        void InitializeDeletedChatNotification(DeleteChatData chatData)
        {
            _messagingHub.BroadcastMessage("RecievedSubscriptionDeletedChatPage", chatData);

            string title = "Deleted Chat";

            string message = "A chat has has been deleted.";

            string updateMessage = LocalNotificationConstants.Update_Message(message);

            CreateMessagingNotification(title, updateMessage);
        }
        #endregion InitializeDeletedChatNotification

        #region CreateMessagingNotification

        /// <summary>
        /// Stamps the notification with the device's local time at the moment it is raised.
        /// </summary>
        void CreateMessagingNotification(string title, string content)
        {
            DateTime currentDateTime = DateTime.Now;

            _localNotificationService.CreateMessagingNotification(title, content, currentDateTime);
        }
        #endregion CreateMessagingNotification

        #region QueryChatDetailsData

        /// <summary>
        /// Fetches all member rows of one chat. Returns an empty ChatsData when the response has no
        /// Data, and throws UnAuthorizedException when no access token can be obtained.
        /// </summary>
        public async Task<ChatsData> QueryChatDetailsData(string chatId)
        {
            // The access token is only checked for being non-empty; the ID token read next is what
            // is sent as Authorization.
            string accessToken = await _authenticationManager.SetAccessToken(false);
            if (!String.IsNullOrEmpty(accessToken))
            {
                // Stored in the shared _token field, which the retry lambda below reads on each
                // attempt.
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            var queryResponse = new ChatsData();

            // get chat details 
            var variables = new
            {
                chatId = chatId
            };

            // Makes a single request; nextToken and scannedCount are requested, but only the items
            // are mapped into the result.
            var queryRequest = new GraphQLRequest
            {
                Query = @"query getChatDetails($chatId: String!)
                {
                    getChatDetails(ChatId: $chatId)
                    {
                        nextToken scannedCount items
                        {
                            ChatId UserId Email PhoneNumber Title UserName IsAdmin LastChange Created CentreGuid ChatType RetailerName LastDeliveryReceipt LastSeenReceipt
                        }
                    }
                }",
                Variables = variables
            };

            // Failures from GraphQLQuery arrive as GraphQLClientException and are retried
            // according to the Polly service's policy.
            var graphQLResponse = await _pollyService.WaitAndRetry(async () => await GraphQLQuery(_token, queryRequest));

            var jsonResponse = JsonConvert.SerializeObject(graphQLResponse);

            if (graphQLResponse.Data != null)
            {
                // With the Newtonsoft serializer Data holds a JSON token, so ToString yields JSON
                // text that can be deserialized again.
                var json = graphQLResponse.Data.ToString();

                var data = JsonConvert.DeserializeObject<ChatsDetailsEntity>(json);

                // Replaces the empty default with whatever the entity holds, which can be null;
                // the callers above use null-conditional access.
                queryResponse = data.ChatsData;
            }

            return queryResponse;
        }

        #endregion QueryChatDetailsData

        /// <summary>
        /// HTTP form of a GraphQL request that adds the given token as an Authorization header on
        /// every message it builds; PreprocessRequest wraps each subscription client's requests in
        /// it.
        /// </summary>
        public class AuthorizedAppSyncHttpRequest : GraphQLHttpRequest
        {
            private readonly string _authorization;

            public AuthorizedAppSyncHttpRequest(GraphQLRequest request, string authorization) : base(request)
            {
                _authorization = authorization;
            }

            /// <summary>
            /// The base class builds the message first, so the header is added on top of whatever
            /// it already set.
            /// </summary>
            public override HttpRequestMessage ToHttpRequestMessage(GraphQLHttpClientOptions options, GraphQL.Client.Abstractions.IGraphQLJsonSerializer serializer)
            {
                var httpRequestMessage = base.ToHttpRequestMessage(options, serializer);

                // Adds the token as given, with no scheme prefix.
                httpRequestMessage.Headers.Add("Authorization", _authorization);

                return httpRequestMessage;
            }
        }

        /// <summary>
        /// JSON object of host and token whose lowercase property names are the keys sent in the
        /// websocket URL header and in the request extensions.
        /// </summary>
        class AppSyncHeader
        {
            [JsonProperty("host")]
            public string Host { get; set; }

            [JsonProperty("authorization")]
            public string Authorization { get; set; }

            public string ToJson()
            {
                return JsonConvert.SerializeObject(this);
            }

            /// <summary>
            /// Encodes the UTF-8 bytes of ToJson as base64; for example
            /// {"host":"h","authorization":"t"} becomes the base64 text of those bytes.
            /// </summary>
            public string ToBase64String()
            {
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.ToJson()));
            }
        }
    }
}

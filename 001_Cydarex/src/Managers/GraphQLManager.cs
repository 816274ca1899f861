/*
 * Turns app requests for footfall figures, reports, document links, news, chats, messages, events,
 * discounts, alerts and consent into GraphQL calls, and maps the returned JSON back into model
 * objects. Most public methods follow one path: refresh the access token, throw
 * UnAuthorizedException if it is empty, store the id token in the shared _token field, build a
 * GraphQLRequest from query text and an anonymous variables object, send it, then deserialize the
 * Data part with Newtonsoft.Json and return its inner payload. Queries go through the retry
 * service, while most mutations call the client directly. The two consent methods take a validated
 * id token instead of using _token.
 */
using GraphQL;
using GraphQL.Client.Abstractions;
using Newtonsoft.Json;
using Cydarex.Exceptions;
using Cydarex.Models.Entities;
using Cydarex.Models.Entities.EventsEntity;
using Cydarex.Models.Entities.MessagesEntity;
using Cydarex.Models.ItemModels;
using Cydarex.Models.ItemModels.DocumentsLinksModel;
using Cydarex.Models.ItemModels.EventsModel;
using Cydarex.Services;
using Cydarex.Webservice.Contracts.GraphQL;
using Cydarex.Webservices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cydarex.Managers
{
    /// <summary>
    /// The only mutable state is _token. Each public method builds and sends its own request, so
    /// the methods can be called in any order. Every method that runs the SetAccessToken check
    /// overwrites _token before it sends anything.
    /// </summary>
    public class GraphQLManager : IGraphQLManager
    {
        #region Private Members
        /// <summary>
        /// Receives each query as a delegate rather than a finished task. The delegate only calls
        /// the client with a request that has already been built.
        /// </summary>
        private readonly IPollyService _pollyService;
        /// <summary>
        /// Sends queries, create and update mutations, and starts subscriptions. It gets the token
        /// as an explicit argument on each call rather than reading it from shared state.
        /// </summary>
        private readonly IGraphQLClientService _graphQLClientService;
        /// <summary>
        /// Source of the id token that is copied into _token once SetAccessToken returns a
        /// non-empty value. The client sends this id token, not the access token string.
        /// </summary>
        private readonly ITokenStorageService _tokenStorageService;
        /// <summary>
        /// SetAccessToken refreshes credentials, and its result is only tested for null or empty.
        /// GetValidIdToken supplies the token directly in the two consent methods.
        /// </summary>
        private readonly IAuthenticationManager _authenticationManager;
        /// <summary>
        /// Holds the id token stored by the most recent authenticated call. The request lambdas
        /// read this field when they run, so the value present at that moment is the one sent.
        /// </summary>
        private string _token;
        #endregion

        #region Constructors
        /// <summary>
        /// Stores the four dependencies exactly as passed. None is checked for null here, so a
        /// missing one only fails when a method first uses it.
        /// </summary>
        public GraphQLManager(IPollyService pollyService, IGraphQLClientService graphQLClientService, ITokenStorageService tokenStorageService, IAuthenticationManager authenticationManager)
        {
            _pollyService = pollyService;
            _graphQLClientService = graphQLClientService;
            _tokenStorageService = tokenStorageService;
            _authenticationManager = authenticationManager;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Fetches one footfall summary record for a retailer and spreads it into three display
        /// rows: WoW, YoY and vs2019. The rows share location, region, country, labels and count
        /// but carry their own percentages and label. If the response has no data or no summary, an
        /// empty collection comes back.
        /// </summary>
        public async Task<System.Collections.Generic.IEnumerable<FootfallSummaryListData>> QueryFootfallSummaryData(string retailerGuid)
        {
            // The refresh must finish before the id token is read from storage. A null or empty
            // result stops the method with UnAuthorizedException before any request is built.
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                // The id token, not the access token just tested, becomes the token the request
                // lambda below passes to the client.
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            // Default result. It stays empty rather than null when the server returns no data, so
            // callers can enumerate it without a null check.
            ObservableCollection<FootfallSummaryListData> footfallSummaryData = new ObservableCollection<FootfallSummaryListData>();
            // The member name input binds to the $input variable in the query text below. Renaming
            // the member without changing the query leaves $input unset.
            var variables = new
            {
                input = retailerGuid
            };

            // The field names here are the server's names. They can differ in case from the entity
            // properties read below, such as vs2019Label in the query and Vs2019Label on the
            // summary.
            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getFootfallSummary($input: String!)
                {
                    getFootfallSummary(retailer_id: $input)
                    {
                        Country
                        Region
                        CurrentWeekLabel
                        DayLabel
                        WoWLabel
                        YoYLabel
                        vs2019Label
                        Site_WoW
                        Site_YoY
                        Site_vs2019
                        RegionalBenchmark_WoW
                        RegionalBenchmark_YoY
                        RegionalBenchmark_vs2019
                        NationalBenchmark_WoW
                        NationalBenchmark_YoY
                        NationalBenchmark_vs2019
                        LastUpdated
                        FootfallCount
                    }
                }",
                Variables = variables
            };

            // The client call is wrapped in a lambda and handed to WaitAndRetry. The lambda reads
            // _token and queryRequest when it runs, so if the wrapper runs it again, the same
            // request object is sent each time.
            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            // A GraphQL response can carry errors with null data. In that case the empty default
            // is returned without deserializing anything.
            if (graphQLResponse.Data != null)
            {
                // ToString turns Data back into JSON text. Its top-level key is the root field
                // name, getFootfallSummary, which the wrapper entity must map to reach
                // FootfallSummaryData.
                var json = graphQLResponse.Data.ToString();
                FootfallSummaryEntity data = JsonConvert.DeserializeObject<FootfallSummaryEntity>(json);
                var footfallSummary = data.FootfallSummaryData;

                // A null summary leaves the empty default in place. Otherwise exactly three rows
                // are built.
                if (footfallSummary != null)
                {
                    // Missing percentages become 0 through GetValueOrDefault before formatting, so
                    // a null Site_WoW shows as the formatted zero, not a blank. A null
                    // FootfallCount likewise becomes 0.
                    FootfallSummaryListData footfallSummaryWoW = new FootfallSummaryListData
                    {
                        Site = StringifyPercentageValue(footfallSummary.Site_WoW.GetValueOrDefault()),
                        Location = "Your Location",
                        RegionalBenchmark = StringifyPercentageValue(footfallSummary.RegionalBenchmark_WoW.GetValueOrDefault()),
                        Region = footfallSummary.Region,
                        NationalBenchmark = StringifyPercentageValue(footfallSummary.NationalBenchmark_WoW.GetValueOrDefault()),
                        Country = footfallSummary.Country,
                        Label = footfallSummary.WoWLabel,
                        CurrentWeekLabel = footfallSummary.CurrentWeekLabel,
                        DayLabel = footfallSummary.DayLabel,
                        LastUpdated = footfallSummary.LastUpdated,
                        FootfallCount = footfallSummary.FootfallCount.GetValueOrDefault()
                    };

                    // Same shared fields as the WoW row. Only the three percentages and the label
                    // change, read from the YoY members.
                    FootfallSummaryListData footfallSummaryYoY = new FootfallSummaryListData
                    {
                        Site = StringifyPercentageValue(footfallSummary.Site_YoY.GetValueOrDefault()),
                        Location = "Your Location",
                        RegionalBenchmark = StringifyPercentageValue(footfallSummary.RegionalBenchmark_YoY.GetValueOrDefault()),
                        Region = footfallSummary.Region,
                        NationalBenchmark = StringifyPercentageValue(footfallSummary.NationalBenchmark_YoY.GetValueOrDefault()),
                        Country = footfallSummary.Country,
                        Label = footfallSummary.YoYLabel,
                        CurrentWeekLabel = footfallSummary.CurrentWeekLabel,
                        DayLabel = footfallSummary.DayLabel,
                        LastUpdated = footfallSummary.LastUpdated,
                        FootfallCount = footfallSummary.FootfallCount.GetValueOrDefault()
                    };

                    // Reads the Vs2019 members. A further comparison row would need its own block
                    // like this one plus its own Add call below.
                    FootfallSummaryListData footfallSummaryVs2019 = new FootfallSummaryListData
                    {
                        Site = StringifyPercentageValue(footfallSummary.Site_Vs2019.GetValueOrDefault()),
                        Location = "Your Location",
                        RegionalBenchmark = StringifyPercentageValue(footfallSummary.RegionalBenchmark_Vs2019.GetValueOrDefault()),
                        Region = footfallSummary.Region,
                        NationalBenchmark = StringifyPercentageValue(footfallSummary.NationalBenchmark_Vs2019.GetValueOrDefault()),
                        Country = footfallSummary.Country,
                        Label = footfallSummary.Vs2019Label,
                        CurrentWeekLabel = footfallSummary.CurrentWeekLabel,
                        DayLabel = footfallSummary.DayLabel,
                        LastUpdated = footfallSummary.LastUpdated,
                        FootfallCount = footfallSummary.FootfallCount.GetValueOrDefault()
                    };


                    // Adding in this order fixes the order the caller receives: WoW first, YoY
                    // second, vs2019 third.
                    var footfallSummaryDataList = new ObservableCollection<FootfallSummaryListData>();
                    footfallSummaryDataList.Add(footfallSummaryWoW);
                    footfallSummaryDataList.Add(footfallSummaryYoY);
                    footfallSummaryDataList.Add(footfallSummaryVs2019);
                    footfallSummaryData = footfallSummaryDataList;                 
                }
            }
            // The declared return type is IEnumerable, but the object is the ObservableCollection
            // built above, holding either zero or three rows.
            return footfallSummaryData;
        }

        /// <summary>
        /// Lists report records. The query takes no arguments, so what it returns depends only on
        /// the token sent with it.
        /// </summary>
        public async Task<ObservableCollection<RetailerReportsData>> QueryRetailerReportsData()
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            ObservableCollection<RetailerReportsData> retailerReportsData = new ObservableCollection<RetailerReportsData>();

            // All requested fields sit on one line separated by spaces. GraphQL treats whitespace
            // and newlines alike, so the layout carries no meaning.
            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getRetailerReports
                {
                    getRetailerReports
                    {
                        ReportType ReportFrequncy CentreGuid RetailerGuid Year Period ReportName ResultUrl Key
                    }
                }"
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                RetailerReportsEntity data = JsonConvert.DeserializeObject<RetailerReportsEntity>(json);
                var retailerReportsList = data.RetailerReportsData;
                // The parsed list replaces the default only when it is present, so a null list
                // field still yields an empty collection.
                if (retailerReportsList != null)
                {
                    retailerReportsData = retailerReportsList;
                }

            }
            return retailerReportsData;
        }

        /// <summary>
        /// Exchanges a stored object key for a URL string. The empty string is returned when the
        /// response has no data.
        /// </summary>
        public async Task<string> QueryPresignedUrlData(string key)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            string presignedUrlData = string.Empty;
            var variables = new
            {
                input = key
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getPresignedUrl($input: String!)
                {
                    getPresignedUrl(key: $input)
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                PresignedUrlEntity data = JsonConvert.DeserializeObject<PresignedUrlEntity>(json);
                var presignedUrl = data.PresignedUrl;
                // The ?? keeps the result non-null even when Data is present but its
                // getPresignedUrl value is null. Callers can therefore test the result with
                // string.IsNullOrEmpty.
                presignedUrlData = presignedUrl ?? string.Empty;

            }
            return presignedUrlData;
        }

        /// <summary>
        /// Reads the active happiness question for a centre. Unlike the other queries, it awaits
        /// the client directly without WaitAndRetry, so whatever the client does on failure reaches
        /// the caller unwrapped.
        /// </summary>
        public async Task<ActiveHappinessQuestionData> QueryActiveHappinessQuestionData(string centreGuid)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            ActiveHappinessQuestionData activeHappinessQuestionData = new ActiveHappinessQuestionData();
            // $centreId is declared as a nullable String, so a null centreGuid passes the query's
            // own declaration. What the server does with null is decided there.
            var variables = new
            {
                centreId = centreGuid
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getActiveHappinessQuestion($centreId: String)
                {
                    getActiveHappinessQuestion(CentreGuid: $centreId)
                    {
                        CentreGuid Question Options Response
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLQuery(_token, queryRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                ActiveHappinessQuestionEntity data = JsonConvert.DeserializeObject<ActiveHappinessQuestionEntity>(json);
                // Assigned without a null check. A response whose getActiveHappinessQuestion value
                // is null makes this method return null instead of the default instance.
                activeHappinessQuestionData = data.ActiveHappinessQuestionData;
            }
            return activeHappinessQuestionData;
        }

        /// <summary>
        /// Loads a centre's documents-and-links structure. The server returns it as one JSON string
        /// inside the Structure field, and this method parses that string a second time into
        /// CentreDocumentsLinksData.
        /// </summary>
        public async Task<CentreDocumentsLinksData> QueryCenterDocumentsData(string centreGuid)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            // Returned unchanged when Data is null or the structure record is missing, so a caller
            // can receive an empty tree object.
            CentreDocumentsLinksData centreDocumentsLinksData = new CentreDocumentsLinksData();
            var variables = new
            {
                centreId = centreGuid
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getDocumentsAndLinksStructure($centreId: String)
                {
                    getDocumentsAndLinksStructure(PK: $centreId)
                    {
                        PK SK Structure
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                CentreDocumentsLinksEntity data = JsonConvert.DeserializeObject<CentreDocumentsLinksEntity>(json);
                DocumentsAndLinksStructureEntity structureData = data.CenterDocumentsAndLinksStructureData;
                // Only the Structure string is used. PK and SK are requested but not read by this
                // method.
                if (structureData != null)
                {
                    string stringifyResponse = structureData.Structure;
                    // Strips every backslash before the second parse, so escaped quotes become
                    // plain ones. For example, {\"Name\":\"A\"} becomes {"Name":"A"}. Backslashes
                    // that were part of the content are removed as well.
                    string jsonData = stringifyResponse.Replace("\\", string.Empty);
                    // If the stripped string is not valid JSON, JsonConvert throws and the
                    // exception leaves this method.
                    centreDocumentsLinksData = JsonConvert.DeserializeObject<CentreDocumentsLinksData>(jsonData);
                }
            }
            return centreDocumentsLinksData;
        }

        /// <summary>
        /// Reads one page of news for a centre. A nextToken from an earlier result can be passed
        /// back, and null is allowed by the nullable $nextToken declaration.
        /// </summary>
        public async Task<NewsFeedContract> QueryNewsFeedData(string centreGuid, string nextToken)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            // Starts as null, so unlike most methods here, a response without data returns null
            // instead of an empty object.
            NewsFeedContract newsFeedDataContract = null;
            // nextToken uses C# shorthand, so the member name comes from the parameter name and
            // must stay equal to $nextToken in the query.
            var variables = new
            {
                centreId = centreGuid,
                nextToken
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getNews($centreId: String, $nextToken: String)
                {
                    getNews(CentreGuid: $centreId, NextToken: $nextToken)
                    {
                        nextToken, items { CentreGuid ImgUrl PostDate Text }
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                // Deserialized straight from the Data JSON with no wrapper entity in between. The
                // text handed over still has getNews as its top-level key, so NewsFeedContract
                // must map that key.
                newsFeedDataContract = JsonConvert.DeserializeObject<NewsFeedContract>(json);
            }
            return newsFeedDataContract;
        }

        /// <summary>
        /// Lists chats together with member details. The query takes no arguments and no nextToken
        /// is sent, so repeated calls send the same request.
        /// </summary>
        public async Task<ChatsData> QueryAllChatData()
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            ChatsData chatsData = new ChatsData();

            // The items selection matches the one in QueryChatDetailsData and CreateChatData. All
            // three need the same edit if the chat model gains a field.
            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getChats
                {
                    getChats
                    {
                        nextToken scannedCount items
                        {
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
                    }
                }"
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                ChatsEntity data = JsonConvert.DeserializeObject<ChatsEntity>(json);
                // No null guard here. A null getChats payload makes the method return null instead
                // of the default ChatsData.
                chatsData = data.ChatsData;
            }
            return chatsData;
        }

        /// <summary>
        /// Fetches one chat by id in the same ChatsData shape as the chat list. A separate wrapper,
        /// ChatsDetailsEntity, is used because the Data JSON is keyed by getChatDetails instead of
        /// getChats.
        /// </summary>
        public async Task<ChatsData> QueryChatDetailsData(string chatId)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            ChatsData chatsData = new ChatsData();
            // $chatId is declared String!, so a null chatId breaks the query's variable rules.
            // GraphQL validation then fails the request instead of returning an empty result.
            var variables = new
            {
                chatId
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getChatDetails($chatId: String!)
                {
                    getChatDetails(ChatId: $chatId)
                    {
                        nextToken scannedCount items
                        {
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
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                ChatsDetailsEntity data = JsonConvert.DeserializeObject<ChatsDetailsEntity>(json);
                // As with the chat list, a null payload replaces the default with null.
                chatsData = data.ChatsData;
            }
            return chatsData;
        }

        /// <summary>
        /// Requests a page from getEarlierMessages for one chat, anchored on queryTimestamp. All
        /// three variables are declared non-null, so callers must supply real strings, nextToken
        /// included.
        /// </summary>
        public async Task<MessagesData> QueryEarlierMessageData(string chatId, string queryTimestamp, string nextToken)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            MessagesData messagesData = new MessagesData();
            var variables = new
            {
                chatId,
                queryTimestamp,
                nextToken
            };

            // The selection includes Options, Replied and Reply, which sendMessage2 below does not
            // request. This keeps the fields needed to show option messages and their answers.
            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getEarlierMessages($chatId: String!, $queryTimestamp: String!, $nextToken: String!)
                {
                    getEarlierMessages(ChatId: $chatId, QueryTimestamp: $queryTimestamp, NextToken: $nextToken)
                    {
                        nextToken scannedCount items
                        {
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
                            ChatUserIds
                            CentreGuid
                            Options
                            Replied
                            Reply
                        }
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                // NullValueHandling.Ignore makes Newtonsoft skip JSON nulls. Properties whose
                // value is null in the response keep whatever the model gives them when it is
                // constructed, instead of being overwritten with null.
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                EarlierMessagesEntity data = JsonConvert.DeserializeObject<EarlierMessagesEntity>(json, settings);
                // The payload is assigned without a null check, so a null getEarlierMessages value
                // returns null rather than the empty MessagesData.
                messagesData = data.EarlierMessagesData;
            }
            return messagesData;
        }

        /// <summary>
        /// Mirror of QueryEarlierMessageData for getLaterMessages. It uses the same variables,
        /// selection and null-skipping settings, and differs only in the root field and the wrapper
        /// type LaterMessagesEntity.
        /// </summary>
        public async Task<MessagesData> QueryLaterMessageData(string chatId, string queryTimestamp, string nextToken)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            MessagesData messagesData = new MessagesData();
            var variables = new
            {
                chatId,
                queryTimestamp,
                nextToken
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getLaterMessages($chatId: String!, $queryTimestamp: String!, $nextToken: String!)
                {
                    getLaterMessages(ChatId: $chatId, QueryTimestamp: $queryTimestamp, NextToken: $nextToken)
                    {
                        nextToken scannedCount items
                        {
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
                            ChatUserIds
                            CentreGuid
                            Options
                            Replied
                            Reply
                        }
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                LaterMessagesEntity data = JsonConvert.DeserializeObject<LaterMessagesEntity>(json, settings);
                messagesData = data.LaterMessagesData;
            }
            return messagesData;
        }

        /// <summary>
        /// Runs a message search for searchTerm and returns the item list taken from the search
        /// result object.
        /// </summary>
        public async Task<List<SearchMessageData>> QuerySearchMessageData(string searchTerm)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            // Returned as is when Data is null. When Data is present, the list from the result
            // replaces it, even if that list is null.
            var searchMessageData = new List<SearchMessageData>();

            var variables = new
            {
                searchTerm
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getMessageSearchResult($searchTerm: String!)
                {
                    getMessageSearchResult(SearchTerm: $searchTerm)
                    {
                        Items {
                          MessageId
                          Content
                          ChatId
                          TimeStamp
                          ChatType
                          MessageType
                          Title
                          Highlight
                        }
                        Suggestions
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                // The Data JSON is keyed by getMessageSearchResult, and SearchMessageEntity
                // exposes it as SearchMessageResultData. Items and Suggestions sit one level
                // further down.
                SearchMessageEntity data = JsonConvert.DeserializeObject<SearchMessageEntity>(json);
                SearchMessageResultData searchMessageResultData = data.SearchMessageResultData;
                searchMessageData = searchMessageResultData.SearchMessageData;
            }
            return searchMessageData;
        }

        /// <summary>
        /// Requests a page of getEvents between two date strings. decending is declared Boolean!
        /// and nextToken String!, so neither can be null, and a caller starting without a token
        /// still has to pass a string.
        /// </summary>
        public async Task<EventsData> QueryEventsData(string startDate, string endDate, bool decending, string nextToken)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            EventsData eventsData = new EventsData();
            // The bool decending is serialized as a JSON true or false, which is what Boolean!
            // expects. All four member names, including decending as written, must stay equal to
            // the variable names in the query.
            var variables = new
            {
                startDate,
                endDate,
                decending,
                nextToken
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getEvents($startDate: String!, $endDate: String!, $decending: Boolean!, $nextToken: String!)
                {
                    getEvents(StartDate: $startDate, EndDate: $endDate, Decending: $decending, NextToken: $nextToken)
                    {
                        nextToken items
                        {
                            CentreGuid
                            EventId
                            Title
                            Description
                            StartDate
                            EndDate
                            EventType
                            ImageS3Key
                        }
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                GetEventsEntity data = JsonConvert.DeserializeObject<GetEventsEntity>(json, settings);
                // A null getEvents payload returns null here, replacing the default EventsData.
                eventsData = data.EventsData;
            }
            return eventsData;
        }

        /// <summary>
        /// Same variables, selection and null-skipping parsing as QueryEventsData, but aimed at
        /// getMyThumbedEvents. The payload is therefore read through GetThumbedEventsEntity, keyed
        /// by that root field.
        /// </summary>
        public async Task<EventsData> QueryThumbedEventsData(string startDate, string endDate, bool decending, string nextToken)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            EventsData eventsData = new EventsData();
            var variables = new
            {
                startDate,
                endDate,
                decending,
                nextToken
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getMyThumbedEvents($startDate: String!, $endDate: String!, $decending: Boolean!, $nextToken: String!)
                {
                    getMyThumbedEvents(StartDate: $startDate, EndDate: $endDate, Decending: $decending, NextToken: $nextToken)
                    {
                        nextToken items
                        {
                            CentreGuid
                            EventId
                            Title
                            Description
                            StartDate
                            EndDate
                            EventType
                            ImageS3Key
                        }
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                GetThumbedEventsEntity data = JsonConvert.DeserializeObject<GetThumbedEventsEntity>(json, settings);
                eventsData = data.EventsData;
            }
            return eventsData;
        }

        /// <summary>
        /// Fetches the caller's response records for one event as an ObservableCollection. A null
        /// payload turns the result into null rather than an empty collection.
        /// </summary>
        public async Task<ObservableCollection<EventResponseData>> QueryEventResponseData(string eventId)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            ObservableCollection<EventResponseData> eventResponseData = new ObservableCollection<EventResponseData>();

            // eventId = eventId names the member explicitly. The result is the same as shorthand,
            // and the name must equal $eventId.
            var variables = new
            {
                eventId = eventId
            };

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getMyResponses($eventId: String!)
                {
                    getMyResponses(EventId: $eventId)
                    {
                        EventId
                        UserId
                        EventType
                        Response
                        Timestamp
                        PhoneNumber
                        FirstName
                        LastName
                        Email
                        RetailerName
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                GetEventResponsesEntity data = JsonConvert.DeserializeObject<GetEventResponsesEntity>(json);
                eventResponseData = data.EventResponseData;
            }
            return eventResponseData;
        }

        /// <summary>
        /// nextToken defaults to null, and $nextToken is nullable, so calling with no argument
        /// sends a null token. Passing the token from an earlier DiscountsData continues from that
        /// result.
        /// </summary>
        public async Task<DiscountsData> QueryDiscountsData(string nextToken = null)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            DiscountsData discountsData = new DiscountsData();

            var variables = new
            {
                nextToken = nextToken
            };

            // nextToken comes after items in the selection. This has no effect on parsing, because
            // Newtonsoft maps JSON properties by name, not by position.
            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getDiscounts($nextToken: String)
                {
                    getDiscounts(NextToken: $nextToken) {
                        items {
                            DiscountId
                            Category
                            Details
                            Headline
                            StoreName
                        }
                        nextToken
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                DiscountsEntity data = JsonConvert.DeserializeObject<DiscountsEntity>(json);
                discountsData = data.DiscountsData;
            }
            return discountsData;
        }

        /// <summary>
        /// Reads emergency alert records. The empty default is kept both when Data is null and when
        /// the payload is null, so a value this method returns is never null.
        /// </summary>
        public async Task<EmergencyAlertsData> QueryEmergencyAlertsData()
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            EmergencyAlertsData emergencyAlertsData = new EmergencyAlertsData();

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query getEmergencyAlerts
                {
                    getEmergencyAlerts
                    {
                        items
                        {
                            Recipients
                            Areas
                            CustomAreas
                            DynamicArn
                        }
                    }
                }"
            };

            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(_token, queryRequest));
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                EmergencyAlertsEntity data = JsonConvert.DeserializeObject<EmergencyAlertsEntity>(json);
                // The null check here is what separates this method from most other queries, which
                // assign the payload directly.
                if (data.EmergencyAlertsData != null)
                {
                    emergencyAlertsData = data.EmergencyAlertsData;
                }
            }
            return emergencyAlertsData;
        }

        /// <summary>
        /// Returns the first document still listed as needing the user's consent. It returns null
        /// when the response, its parsed body or its list is missing or empty. Further documents in
        /// the list are not returned by this call.
        /// </summary>
        public async Task<DocumentForConsentEntity> QueryDocumentsRequiringConsent()
        {
            // GetValidIdToken replaces the SetAccessToken check used elsewhere. The token lives in
            // a local, not in _token, and this method throws no UnAuthorizedException of its own.
            var idToken = await _authenticationManager.GetValidIdToken();

            GraphQLRequest queryRequest = new GraphQLRequest
            {
                Query = @"query
                {
                    getMyDocumentsRequiringConsent 
                    {
                        Key,
                        Title,
                        Description
                    }
                }"
            };

            // The lambda captures the local idToken, so any repeated run by WaitAndRetry sends the
            // same token value.
            GraphQLResponseEntity graphQLResponse = await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLQuery(idToken, queryRequest));

            // The ?. lets a null response object fall through to the final return null instead of
            // throwing.
            if (graphQLResponse?.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                DocumentForConsentContract data = JsonConvert.DeserializeObject<DocumentForConsentContract>(json);

                var docsConsentDataList = data?.Data;

                if (docsConsentDataList != null && docsConsentDataList.Any())
                {
                    // First() cannot throw here, because Any() returned true just above.
                    var firstItem = docsConsentDataList.First();

                    // Only Key, Title and Description are copied. Key is the value that
                    // ConfirmDocumentConsent sends as its documentKey argument.
                    return new DocumentForConsentEntity()
                    {
                        Key = firstItem.Key,
                        Description = firstItem.Description,
                        Title = firstItem.Title
                    };
                }
            }

            // Reached for a missing response, missing data, a null parsed body or an empty list.
            // Callers must handle null.
            return null;

        }

        /// <summary>
        /// Sends consentToDocument for one key through WaitAndRetry, using the client's update
        /// mutation call. The mutation's result is not read, and nothing is returned to the caller.
        /// </summary>
        public async Task ConfirmDocumentConsent(string documentKey)
        {
            var idToken = await _authenticationManager.GetValidIdToken();

            var variables = new
            {
                documentKey
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation consentToDocument($documentKey: String!)
                {
                    consentToDocument(Key: $documentKey)
                }",
                Variables = variables
            };

            await _pollyService.WaitAndRetry(async () => await _graphQLClientService.GraphQLMutationUpdate(idToken, mutationRequest));
        }

        /// <summary>
        /// Saves a happiness question response and returns the question record the server sends
        /// back. Like the other create-style mutations below, it calls GraphQLMutationCreate
        /// directly without WaitAndRetry.
        /// </summary>
        public async Task<SaveHappinessQuestionData> CreateHappinessQuestionData(string response, string centreGuid)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            SaveHappinessQuestionData saveHappinessQuestionData = new SaveHappinessQuestionData();
            // The parameter centreGuid is renamed to centreId here so that the member matches
            // $centreId. response maps to $response.
            var variables = new
            {
                response = response,
                centreId = centreGuid
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation saveHappinessQuestion($response: String!, $centreId: String!)
                {
                    saveHappinessQuestion(Response: $response, CentreGuid: $centreId)
                    {
                        CentreGuid Question Options Response
                    }
                }",
                Variables = variables
            };

            // A direct await, so any failure from the client reaches the caller with no retry
            // wrapper.
            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                SaveHappinessQuestionEntity data = JsonConvert.DeserializeObject<SaveHappinessQuestionEntity>(json);
                // A null saveHappinessQuestion payload replaces the default instance with null.
                saveHappinessQuestionData = data.SaveHappinessQuestionData;

            }

            return saveHappinessQuestionData;
        }

        /// <summary>
        /// Creates a chat with the given title and returns the same chat field set the chat list
        /// uses.
        /// </summary>
        public async Task<ChatData> CreateChatData(string title)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            ChatData chatData = new ChatData();
            var variables = new
            {
                title
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation createChat($title: String!)
                {
                    createChat(Title: $title)
                    {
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
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                ChatEntity data = JsonConvert.DeserializeObject<ChatEntity>(json);
                // A null createChat payload returns null instead of the empty ChatData.
                chatData = data.ChatData;

            }

            return chatData;
        }

        /// <summary>
        /// Renames a chat. The response holds ChatName plus ids rather than the full chat field
        /// set, so it is parsed into UpdateChatData instead of ChatData.
        /// </summary>
        public async Task<UpdateChatData> EditChatData(string chatId, string chatName)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            UpdateChatData updateChatData = new UpdateChatData();
            // chatName binds to $chatName, and the query passes it on as the ChatName argument.
            // The C# name and the server argument name differ only in case.
            var variables = new
            {
                chatId,
                chatName
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation editChat($chatId: String!, $chatName: String!)
                {
                    editChat(ChatId: $chatId, ChatName: $chatName)
                    {
                        ChatId
                        CentreGuid
                        UserId
                        ChatName
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                EditChatEntity data = JsonConvert.DeserializeObject <EditChatEntity>(json);
                updateChatData = data.UpdateChatData;

            }

            return updateChatData;
        }

        /// <summary>
        /// Deletes a chat by id and returns the ChatId, CentreGuid and UserId the server echoes. It
        /// uses the same GraphQLMutationCreate call as the creating mutations.
        /// </summary>
        public async Task<DeleteChatData> DeleteChatData(string chatId)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            DeleteChatData deleteChatData = new DeleteChatData();
            var variables = new
            {
                chatId = chatId
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation deleteChat($chatId: String!)
                {
                    deleteChat(ChatId: $chatId)
                    {
                        ChatId
                        CentreGuid
                        UserId
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                DeleteChatEntity data = JsonConvert.DeserializeObject<DeleteChatEntity>(json);
                deleteChatData = data.DeleteChatData;

            }

            return deleteChatData;
        }

        /// <summary>
        /// Posts a message with sendMessage2. messageType is a plain string, but the query declares
        /// MessageType!, a GraphQL enum. The string must exactly match one of the server's enum
        /// value names, or validation fails.
        /// </summary>
        public async Task<MessageData> SendMessageData(string chatId, string messageType, string content)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            MessageData messageData = new MessageData();
            var variables = new
            {
                chatId,
                messageType,
                content
            };

            // This selection omits Options, Replied and Reply. Those properties are absent from
            // the returned JSON, so MessageData keeps whatever values its construction gives them.
            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation sendMessage2($chatId: String!, $messageType: MessageType!, $content: String!)
                {
                    sendMessage2(ChatId: $chatId, MessageType: $messageType, Content: $content)
                    {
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
                        ChatUserIds
                        CentreGuid
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                SendMessageEntity data = JsonConvert.DeserializeObject<SendMessageEntity>(json, settings);
                messageData = data.MessageData;

            }

            return messageData;
        }

        /// <summary>
        /// Sets a message's status through setMessageStatus2 without a reply. status is sent as a
        /// string that must match a MessageStatus enum name.
        /// </summary>
        public async Task<MessageData> SetMessageStatusData(string chatId, string messageId, string status)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            MessageData messageData = new MessageData();
            var variables = new
            {
                chatId,
                messageId,
                status
            };

            // Requests the full message field set, including Options, Replied and Reply, so the
            // returned MessageData reflects the stored message after the update.
            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation setMessageStatus2($chatId: String!, $messageId: String!, $status: MessageStatus!)
                {
                    setMessageStatus2(ChatId: $chatId, MessageId: $messageId, Status: $status)
                    {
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
                        ChatUserIds
                        CentreGuid
                        Options
                        Replied
                        Reply
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                SetStatusMessageEntity data = JsonConvert.DeserializeObject<SetStatusMessageEntity>(json, settings);
                messageData = data.MessageData;

            }

            return messageData;
        }

        /// <summary>
        /// Same setMessageStatus2 mutation, but it also passes selectedOption as the Reply argument
        /// together with the status.
        /// </summary>
        public async Task<MessageData> SetMessageStatusDataOnOptionSelected(string chatId, string messageId, string selectedOption, string status)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            MessageData messageData = new MessageData();
            // reply = selectedOption gives the member the name $reply needs. Shorthand would name
            // it selectedOption, and $reply would stay unset.
            var variables = new
            {
                chatId,
                messageId,
                reply = selectedOption,
                status
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation setMessageStatus2($chatId: String!, $messageId: String!, $reply: String!, $status: MessageStatus!)
                {
                    setMessageStatus2(ChatId: $chatId, MessageId: $messageId, Reply: $reply, Status: $status)
                    {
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
                        ChatUserIds
                        CentreGuid
                        Options
                        Replied
                        Reply
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                SetStatusMessageEntity data = JsonConvert.DeserializeObject<SetStatusMessageEntity>(json, settings);
                messageData = data.MessageData;

            }

            return messageData;
        }

        /// <summary>
        /// Sends a receipt for one message with a MessageStatus value. It returns the receipt
        /// fields the server echoes, including ReceiptTimestamp.
        /// </summary>
        public async Task<ReceiptData> SendMessageReceiptData(string chatId, string messageId, string status)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            ReceiptData receiptData = new ReceiptData();
            var variables = new
            {
                chatId,
                messageId,
                status
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation sendReceipt($chatId: String!, $messageId: String!, $status: MessageStatus!)
                {
                    sendReceipt(ChatId: $chatId, MessageId: $messageId, Status: $status)
                    {
                        ChatId
                        MessageId
                        FromUserId
                        Status
                        ReceiptTimestamp
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                SendReceiptEntity data = JsonConvert.DeserializeObject<SendReceiptEntity>(json, settings);
                // A null sendReceipt payload replaces the default ReceiptData with null.
                receiptData = data.ReceiptData;

            }

            return receiptData;
        }

        /// <summary>
        /// Adds a comment response to an event through eventAddComment and returns the resulting
        /// response record. A null payload yields null.
        /// </summary>
        public async Task<EventResponseData> AddCommentEventData(string eventId, string response)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            EventResponseData eventResponseData = new EventResponseData();
            var variables = new
            {
                eventId = eventId,
                response = response
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation eventAddComment($eventId: String!, $response: String!)
                {
                    eventAddComment(EventId: $eventId, Response: $response)
                    {
                        EventId
                        UserId
                        EventType
                        Response
                        Timestamp
                        PhoneNumber
                        FirstName
                        LastName
                        Email
                        RetailerName
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                AddCommentsEventEntity data = JsonConvert.DeserializeObject<AddCommentsEventEntity>(json);
                eventResponseData = data.EventResponseData;

            }
            return eventResponseData;
        }

        /// <summary>
        /// Same flow and returned fields as AddCommentEventData, but the response string goes to
        /// the eventAddStars mutation and is read back through AddStarsEventEntity.
        /// </summary>
        public async Task<EventResponseData> AddStarEventData(string eventId, string response)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            EventResponseData eventResponseData = new EventResponseData();
            var variables = new
            {
                eventId = eventId,
                response = response
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation eventAddStars($eventId: String!, $response: String!)
                {
                    eventAddStars(EventId: $eventId, Response: $response)
                    {
                        EventId
                        UserId
                        EventType
                        Response
                        Timestamp
                        PhoneNumber
                        FirstName
                        LastName
                        Email
                        RetailerName
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                AddStarsEventEntity data = JsonConvert.DeserializeObject<AddStarsEventEntity>(json);
                eventResponseData = data.EventResponseData;

            }
            return eventResponseData;
        }

        /// <summary>
        /// The third event response mutation, eventAddThumb. Only the mutation name and the wrapper
        /// type AddThumbEventEntity differ from the comment and star versions.
        /// </summary>
        public async Task<EventResponseData> AddThumbEventData(string eventId, string response)
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            EventResponseData eventResponseData = new EventResponseData();
            var variables = new
            {
                eventId = eventId,
                response = response
            };

            GraphQLRequest mutationRequest = new GraphQLRequest
            {
                Query = @"mutation eventAddThumb($eventId: String!, $response: String!)
                {
                    eventAddThumb(EventId: $eventId, Response: $response)
                    {
                        EventId
                        UserId
                        EventType
                        Response
                        Timestamp
                        PhoneNumber
                        FirstName
                        LastName
                        Email
                        RetailerName
                    }
                }",
                Variables = variables
            };

            GraphQLResponseEntity graphQLResponse = await _graphQLClientService.GraphQLMutationCreate(_token, mutationRequest);
            var graphQLResponseJson = JsonConvert.SerializeObject(graphQLResponse);
            if (graphQLResponse.Data != null)
            {
                var json = graphQLResponse.Data.ToString();
                AddThumbEventEntity data = JsonConvert.DeserializeObject<AddThumbEventEntity>(json);
                eventResponseData = data.EventResponseData;

            }
            return eventResponseData;
        }

        /// <summary>
        /// Starts the send-message subscription after the usual token refresh. The id token is
        /// handed to the client service, which handles the subscription, and nothing is returned
        /// here.
        /// </summary>
        public async Task SubscribeToSendMessage()
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            // The token is fixed at the moment this call is made. A later refresh of _token by
            // another method does not pass into this call.
            await _graphQLClientService.GraphQLSubscriptionToSendMessage(_token);
        }

        /// <summary>
        /// Same token refresh, then the client starts the add-user-to-chat subscription with the
        /// stored id token.
        /// </summary>
        public async Task SubscribeToAddUserToChat()
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            await _graphQLClientService.GraphQLSubscriptionAddUserToChat(_token);
        }

        /// <summary>
        /// Same token refresh, then the client starts the delete-user-from-chat subscription.
        /// </summary>
        public async Task SubscribeToDeleteUserFromChat()
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            await _graphQLClientService.GraphQLSubscriptionDeleteUserFromChat(_token);
        }

        /// <summary>
        /// Same token refresh, then the client starts the chat-edited subscription.
        /// </summary>
        public async Task SubscribeToChatEdited()
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            await _graphQLClientService.GraphQLSubscriptionToChatEdited(_token);
        }

        /// <summary>
        /// Same token refresh, then the client starts the chat-deleted subscription.
        /// </summary>
        public async Task SubscribeToChatDeleted()
        {
            var accessToken = await _authenticationManager.SetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                _token = await _tokenStorageService.GetIdToken();
            }
            else
            {
                throw new UnAuthorizedException();
            }

            await _graphQLClientService.GraphQLSubscriptionToChatDeleted(_token);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Formats a fraction as a percentage with one decimal place, using the current culture. P
        /// multiplies by 100, so 0.1234 becomes 12.3, and -0.05 becomes -5.0, each with the
        /// culture's percent sign and spacing. A 0 from a missing value gives the zero form.
        /// </summary>
        private static string StringifyPercentageValue(double value)
        {
            return $"{value:P1}";
        }
        #endregion
    }
}

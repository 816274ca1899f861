/*
 * Backs an event detail page: it shows one event, the user's saved responses to it, and lets the
 * user comment, rate it with stars and mark it as interesting. InitializeWithParam stores the
 * passed event and calls LoadEvent, which copies its fields into bindable properties, downloads
 * the event image when there is an image key, and then calls FetchEventResponse to read the user's
 * earlier comment, rating and thumb. The commands, the Rating setter and the connectivity override
 * all route to the same private methods, which share IsBusy and the error list. Every server call
 * handles UnAuthorizedException the same way (alert, then logout); any other exception is logged
 * and added to the error list.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Infrastructure;
using Cydarex.Managers;
using Cydarex.Models.ItemModels.EventsModel;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Webservice;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Class for Events ViewModel
    /// </summary>
    public class EventPageViewModel : PageViewModelBase, IInitializable<EventPageParam>
    {
        #region Private Properties
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly IMediaApiWebservice _mediaApiWebservice;
        private readonly IUserDialogs _userDialogs;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IErrorLogger _errorLogger;
        private bool _isRefreshing;
        private EventDataModel _event;
        private ObservableCollection<EventResponseData> _eventResponse;
        private Xamarin.Forms.ImageSource _image;
        private bool _isLoading;
        private bool _shouldDisplay;
        private bool _isInteractive;
        private string _eventType;
        private string _dateText;
        private string _title;
        private string _description;
        private string _comment;
        /// <summary>
        /// Backing value for Rating; the deferred star upload reads this field when it runs, not
        /// the value passed to the setter.
        /// </summary>
        private int _rating;
        private string _thumbResponse;
        private string _navigationBarTitle;
        private GridLength _rowImageDefinition;
        #endregion

        #region Commands
        public System.Windows.Input.ICommand RefreshPageCommand { get; set; }

        public System.Windows.Input.ICommand CancelCommand { get; set; }

        public System.Windows.Input.ICommand SubmitCommand { get; set; }

        public System.Windows.Input.ICommand InterestedCommand { get; set; }

        #endregion

        #region Constructor
        public EventPageViewModel(IOrientationHandler orientationHandler,
                                  IUserInfoManager userInfoManager,                                  
                                  IUserDialogs userDialogs,
                                  IGraphQLManager graphQLManager,
                                  INavigationService navigationService,
                                  IMediaApiWebservice mediaApiWebservice,
                                  IUserLoginService userLoginService,
                                  IErrorLogger errorLogger) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;           
            _userDialogs = userDialogs;         
            _mediaApiWebservice = mediaApiWebservice;
            _graphQLManager = graphQLManager;
            _userLoginService = userLoginService;
            _errorLogger = errorLogger;
            ShowNavigationBar = true;

            RotatePortait();

            #region refresh command
            // Pull-to-refresh re-runs the full load, including the image download and the response
            // query.
            RefreshPageCommand = new Command(async () =>
            {
                await LoadEvent();
                // IsPullToRefreshEnabled is computed from IsBusy and IsNetworkOffline, so it is
                // announced again once LoadEvent has reset IsBusy in its finally block.
                OnPropertyChanged(nameof(IsPullToRefreshEnabled));
            });
            #endregion

            #region cancel command
            // Discards an unsent edit by putting back the comment from the last fetched responses.
            CancelCommand = new Command(() =>
            {
                CancelResponse();
            });
            #endregion

            #region submit command
            SubmitCommand = new Command(async () =>
            {
                await AddResponse();
            });
            #endregion

            #region interested command
            // Toggles the interested flag against the server, based on the current ThumbResponse.
            InterestedCommand = new Command(async () =>
            {
                await AddToInterested();
            });
            #endregion         
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Null when App.RetailerInfo is null, which the error handlers below turn into "N/A".
        /// </summary>
        public string CentreName => App.RetailerInfo?.CentreName.ToString();

        public string RetailerName => App.RetailerInfo?.RetailerName.ToString();

        /// <summary>
        /// True, when the pull to refresh is in progress
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        /// <summary>
        /// True only when no load or upload is running and the device is online.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;

        public EventDataModel Event
        {
            get { return _event; }
            set { SetProperty(ref _event, value); }
        }

        public ObservableCollection<EventResponseData> EventResponse
        {
            get { return _eventResponse; }
            set { SetProperty(ref _eventResponse, value); }
        }

        /// <summary>
        /// image property for the event's image
        /// </summary>
        public ImageSource Image
        {
            get => _image;
            set { SetProperty(ref _image, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool ShouldDisplay
        {
            get { return _shouldDisplay; }
            set { SetProperty(ref _shouldDisplay, value); }
        }

        public bool IsInteractive
        {
            get { return _isInteractive; }
            set { SetProperty(ref _isInteractive, value); }
        }

        /// <summary>
        /// Property for eventType
        /// </summary>
        public string EventType
        {
            get { return _eventType; }
            set { SetProperty(ref _eventType, value); }
        }

        /// <summary>
        /// Property for date
        /// </summary>
        public string DateText
        {
            get { return _dateText; }
            set { SetProperty(ref _dateText, value); }
        }

        /// <summary>
        /// Property for title
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Property for description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public string Comment
        {
            get { return _comment; }
            set { SetProperty(ref _comment, value); }
        }

        public int Rating
        {
            get { return _rating; }
            set
            {
                // The stored value is updated first, then a positive rating is posted to the
                // server unless a load is in progress.
                SetProperty(ref _rating, value);
                // IsLoading is true for the whole of LoadEvent, so the rating read back from the
                // server there is shown without being sent again.
                if (!IsLoading)
                {
                    // The upload is queued on the main thread and reads _rating when it runs; a
                    // rating of 0, the default when no Stars response exists, is never posted.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (_rating > 0)
                        {
                            await AddStarResponseEventData(_rating);
                        }
                    });
                }
            }
        }

        public string ThumbResponse
        {
            get { return _thumbResponse; }
            set { SetProperty(ref _thumbResponse, value); }
        }

        public string NavigationBarTitle
        {
            get { return _navigationBarTitle; }
            set { SetProperty(ref _navigationBarTitle, value); }
        }

        public GridLength RowImageDefinition
        {
            get { return _rowImageDefinition; }
            set { SetProperty(ref _rowImageDefinition, value); }
        }
        #endregion

        #region IInitializable
        public async Task InitializeWithParam(EventPageParam param = null)
        {
            // A null parameter leaves the page empty, because nothing sets Event or starts a load.
            if (param != null)
            {
                Event = param.EventDataModel;
                await LoadEvent();
            }
        }
        #endregion

        #region PageViewModelBase Override Methods
        /// <summary>
        /// Method on connectivity state h check event fires
        /// </summary>
        public override async void OnConnectivityStateChanged(bool isOnline)
        {
            // Runs the base connectivity handling first, so IsNetworkOffline is current before the
            // page reloads and IsPullToRefreshEnabled is announced again.
            base.OnConnectivityStateChanged(isOnline);
            // Coming back online reloads the event; going offline only updates the pull-to-refresh
            // state.
            if (isOnline)
                await LoadEvent();
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Load the event data
        /// </summary>
        /// <returns></returns>
        private async Task LoadEvent()
        {
            // Cleared at the start so the pull-to-refresh spinner stops as soon as the reload
            // begins, not after the network calls finish.
            IsRefreshing = false;

            try
            {
                IsBusy = true;
                // Suppresses the star upload in the Rating setter while FetchEventResponse sets
                // Rating from server data.
                IsLoading = true;
                NavigationBarTitle = "Events";
               
                if (Event != null)
                {
                    Title = Event.Title;
                    DateText = Event.DateText;
                    EventType = Event.EventType;
                    Description = Event.Description;
                    // Only events whose type is "EventPromotion", compared without regard to case,
                    // allow responses.
                    IsInteractive = Event.EventType.Equals("EventPromotion", StringComparison.InvariantCultureIgnoreCase);
                    // The image row is shown only when the key has at least one character that is
                    // not whitespace.
                    ShouldDisplay = Event.ImageS3Key != null && !string.IsNullOrWhiteSpace(Event.ImageS3Key);

                    if (ShouldDisplay)
                    {
                        // An Auto row sizes itself to the image; a zero Absolute row below hides
                        // the image area entirely.
                        RowImageDefinition = new GridLength(1, GridUnitType.Auto);
                        // Only the part after the last slash is sent to the media service. For
                        // "events/abc/pic.jpg", LastIndexOf gives 10, position is 11 and the
                        // substring is the 7 characters "pic.jpg"; a key with no slash gives
                        // position 0 and is sent whole.
                        int position = Event.ImageS3Key.LastIndexOf("/") + 1;
                        var mediaPath = Event.ImageS3Key.Substring(position, Event.ImageS3Key.Length - position);
                        var image = await GetMediaFromServer(mediaPath);
                        // A failed download still yields the placeholder image from
                        // GetMediaFromServer, so the previous Image is kept only if this returns
                        // null.
                        if (image != null)
                        {
                            Image = image;
                        }
                    }
                    else
                    {
                        RowImageDefinition = new GridLength(0, GridUnitType.Absolute);
                    }

                    // Responses are fetched whether or not the event has an image.
                    await FetchEventResponse(Event.EventId);
                }
            }
            catch (UnAuthorizedException)
            {
                // The helper methods catch their own errors, so these handlers mainly cover
                // failures while copying the event fields.
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                // Each missing value is reported as "N/A" so that the error popup still has all
                // three fields.
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                // Runs on success and on failure, so the page is never left busy or in loading
                // mode after an error.
                IsBusy = false;
                IsLoading = false;
            }
        }

        private async Task FetchEventResponse(string eventId)
        {
            try
            {
                var response =  await _graphQLManager.QueryEventResponseData(eventId);
                if (response != null)
                {
                    EventResponse = response;
                    // An empty result leaves the Comment, Rating and ThumbResponse values from any
                    // earlier fetch in place.
                    if (EventResponse != null && EventResponse.Any())
                    {
                        // The first response of each type is used, with a default when that type
                        // is missing. Stars "4" and Thumb "true" with no Comment give Comment "",
                        // Rating 4 and ThumbResponse "true".
                        Comment = EventResponse.FirstOrDefault(x => x.EventType == "Comment")?.Response ?? string.Empty;
                        string ratingResponse = EventResponse.FirstOrDefault(x => x.EventType == "Stars") ?.Response ?? "0";
                        // A Stars value that is not a number makes int.Parse throw; the catch
                        // below logs and reports it, and ThumbResponse stays unchanged.
                        Rating = int.Parse(ratingResponse);
                        ThumbResponse = EventResponse.FirstOrDefault(x => x.EventType == "Thumb")?.Response ?? "false";
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
        }

        /// <summary>
        /// This method is used to get media from server
        /// </summary>
        /// <param name="mediaPath">media path</param>
        /// <returns>promotion media image</returns>
        private async Task<ImageSource> GetMediaFromServer(string mediaPath)
        {
            byte[] byteArray = null;
            var task = await GetPhotoFromServer(mediaPath);
            byteArray = task;

            // Null bytes, which is what every failed download returns, give the bundled
            // placeholder. Otherwise the stream factory builds a new MemoryStream over the same
            // bytes each time the image source is opened.
            return byteArray is null ? (ImageSource)Xamarin.Forms.ImageSource.FromFile("img_placeholder.png") : Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(byteArray));
        }

        /// <summary>
        /// Method for get the photo from the S3 server
        /// </summary>
        /// <param name="imagePath"> about document image path name</param>
        /// <returns>Image Array</returns>
        private async Task<byte[]> GetPhotoFromServer(string imagePath)
        {
            byte[] image = null;
            try
            {
                // Earlier errors are cleared before the request, so the error list only reflects
                // this download.
                ClearErrors();

                image = await _mediaApiWebservice.GetEventPhotoFromServer(imagePath);
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }

            // Null when the request failed or the service returned nothing; GetMediaFromServer
            // turns this into the placeholder.
            return image;
        }

        private async Task<EventResponseData> AddCommentEventData()
        {
            // An empty object is returned instead of null when the call is skipped or fails, so
            // AddResponse can read Response without a null check.
            EventResponseData eventResponseData = new EventResponseData();
            try
            {
                IsBusy = true;
                ClearErrors();

                // Both the event id and the bound Comment must be non-empty before anything is
                // sent; otherwise the empty result is returned.
                if (!string.IsNullOrEmpty(Event.EventId) && !string.IsNullOrEmpty(Comment))
                {
                    var response = await _graphQLManager.AddCommentEventData(Event.EventId, Comment);
                    if (response != null)
                    {
                        eventResponseData = response;
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                // IsBusy is reset even after an error, so pull-to-refresh is available again once
                // the submit ends.
                IsBusy = false;
            }

            return eventResponseData;
        }

        private async Task<EventResponseData> AddStarResponseEventData(int rating)
        {
            EventResponseData eventResponseData = new EventResponseData();
            try
            {
                IsBusy = true;
                ClearErrors();

                // The interpolated int is never an empty string, so in practice only the event id
                // decides whether the call is made.
                if (!string.IsNullOrEmpty(Event.EventId) && !string.IsNullOrEmpty($"{this.Rating}"))
                {
                    // Sends the rating passed by the caller, which is the value the Rating setter
                    // had stored.
                    var response = await _graphQLManager.AddStarEventData(Event.EventId, rating.ToString());
                    if (response != null)
                    {
                        eventResponseData = response;
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }

            return eventResponseData;
        }

        /// <summary>
        /// Returns "true" only when the server echoes exactly "true", "false" for any other
        /// non-null reply, and an empty string when the call is skipped or fails.
        /// </summary>
        private async Task<string> AddThumbResponseEventData(string response)
        {
            var result = string.Empty; 
            try
            {
                IsBusy = true;
                ClearErrors();

                if (!string.IsNullOrEmpty(Event.EventId) && !string.IsNullOrEmpty(response))
                {
                    var eventResponseData = await _graphQLManager.AddThumbEventData(Event.EventId, response);
                    if (eventResponseData != null)
                    {
                        if (eventResponseData.Response == "true")
                        {
                            result = "true";
                        }
                        else
                        {
                            result = "false";
                        }
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }

            return result;
        }

        private void CancelResponse()
        {
            // With no fetched responses, the current text is left as it is.
            if (EventResponse != null && EventResponse.Any())
            {
                var comment = EventResponse.FirstOrDefault(x => x.EventType == "Comment")?.Response ?? string.Empty;
                Comment = comment;
            }
        }

        private async Task AddResponse()
        {
            // An empty comment is rejected locally with a toast, without calling the server.
            if (!string.IsNullOrEmpty(Comment))
            {
                var commentResponse = await AddCommentEventData();
                // Success is judged by a non-empty Response in the returned data; the empty object
                // returned on failure leads to the error toast.
                if (!string.IsNullOrEmpty(commentResponse.Response))
                {
                    Comment = commentResponse.Response;
                    // Refetching updates EventResponse, so a later cancel restores the comment
                    // just saved and not the older one.
                    await FetchEventResponse(Event.EventId);
                    _userDialogs.Toast("Successfully added your response to this event.");
                }
                else
                {
                    _userDialogs.Toast("Something went wrong while processing your request.");
                }
            }
            else
            {
                _userDialogs.Toast("Please add comments to this event.");
            }
        }

        private async Task AddToInterested()
        {
            var response = string.Empty;
            // Sends the opposite of the current state: "true" sends "false", and any other value,
            // including null before the first fetch, sends "true".
            if (ThumbResponse == "true")
            {
                response = await AddThumbResponseEventData("false");
            }
            else
            {
                response = await AddThumbResponseEventData("true");
            }

            HandleInterestResponse(response);
        }

        private void HandleInterestResponse(string response)
        {
            // Both branches store the result; any value other than "true", including the empty
            // string from a skipped or failed call, takes the second branch.
            if (!string.IsNullOrEmpty(response) && response.Equals("true"))
            {
                ThumbResponse = response;
                _userDialogs.Toast("Successfully added this to interested events.");
            }
            else
            {
                ThumbResponse = response;
                _userDialogs.Toast("Successfully removed this to interested events.");
            }
        }

        /// <summary>
        /// Shows the Authentication page
        /// </summary>
        /// <returns></returns>
        private async Task ShowAuthenticationPage()
        {
            // The alert is awaited, so logout only starts after the user dismisses the
            // unauthenticated message.
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);

            await ProcessUserLogout(_userLoginService);
        }
        #endregion
    }
}

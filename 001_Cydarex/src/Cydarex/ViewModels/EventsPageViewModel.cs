/*
 * Backs an events page with three tabs (upcoming, past and interested), each with its own
 * collection, paging token, load-more flag, refreshing flag and has-events flag. Initialize posts
 * LoadProperties to the main thread. LoadProperties fetches all three lists in turn through the
 * GraphQL manager and then selects the upcoming tab, and IsFirstLoad keeps the tab setters from
 * reloading during that first pass. After that, selecting a tab, pulling to refresh or coming back
 * online re-queries a list and swaps in a new collection. The load-more commands pass the stored
 * token to fetch the next page and append it. On every query path an unauthorized error leads to
 * an alert and logout, and any other exception is logged and added to the base class's error list.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Managers;
using Cydarex.Models.ItemModels.EventsModel;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Each tab keeps its state in its own parallel fields, properties and methods. A change to one
    /// tab's paging or refresh steps usually has to be repeated in the two matching methods for the
    /// other tabs.
    /// </summary>
    public class EventsPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Injected services are kept for the page's lifetime. The navigation service is also
        /// handed to the base class, the dialogs and login service are used only on the
        /// unauthorized path, and the user info manager is used only to fill error details.
        /// </summary>
        private readonly IUserInfoManager _userInfoManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// For each tab, Selected triggers a reload when it becomes true after the first load,
        /// ShowLoadMore drives the paging button, Refreshing backs pull-to-refresh, Has is set from
        /// whether the list has any items, and NextToken is the cursor passed to the next page
        /// request.
        /// </summary>
        private bool _isUpcomingSelected;
        private bool _showLoadMoreUpcomingButton;
        private bool _isUpcomingRefreshing;
        private bool _hasUpcomingEvents;
        private string _upcomingNextToken;
        private bool _isPastSelected;
        private bool _showLoadMorePastButton;
        private bool _isPastRefreshing;
        private bool _hasPastEvents;
        private string _pastNextToken;
        private bool _isInterestedSelected;
        private bool _showLoadMoreInterestedButton;
        private bool _isInterestedRefreshing;
        private bool _hasInterestedEvents;
        private string _interestedNextToken;
        private string _navigationBarTitle;

        /// <summary>
        /// Only the three Reload methods set this; pull-to-refresh and load-more leave it alone.
        /// </summary>
        private bool _isReloading;
        /// <summary>
        /// True from construction until LoadProperties ends its first pass. While it is true, the
        /// tab setters do not queue reloads. Later full loads, such as on reconnect, never set it
        /// back to true.
        /// </summary>
        private bool _isFirstLoad;
        /// <summary>
        /// These start empty so bindings have a collection before the first query. The Initialize
        /// methods replace the whole instance instead of filling it, so anything bound to the old
        /// instance only sees the new one through the property setter.
        /// </summary>
        private ObservableCollection<EventDataModel> _upcomingEventsDataList = new ObservableCollection<EventDataModel>();
        private ObservableCollection<EventDataModel> _pastEventsDataList = new ObservableCollection<EventDataModel>();
        private ObservableCollection<EventDataModel> _interestedEventsDataList = new ObservableCollection<EventDataModel>();

        public EventsPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            IUserDialogs userDialogs,
            IGraphQLManager graphQLManager,
            INavigationService navigationService,
            IUserLoginService userLoginService,
            IErrorLogger errorLogger) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _graphQLManager = graphQLManager;
            _userLoginService = userLoginService;
            _errorLogger = errorLogger;

            // Set before any tab flag is assigned, so LoadProperties can select the upcoming tab
            // without queuing a second fetch of data it has just loaded.
            IsFirstLoad = true;
            ShowNavigationBar = true;

            RotatePortait();

            // Each refresh command re-raises IsPullToRefreshEnabled afterwards. That property is
            // computed from IsBusy and IsNetworkOffline and has no setter that could announce a
            // change.
            RefreshUpcomingPageCommand = new Command(async () =>
            {
                await RefreshUpcomingEvents();
                OnPropertyChanged("IsPullToRefreshEnabled");
            });

            RefreshPastPageCommand = new Command(async () =>
            {
                await RefreshPastEvents();
                OnPropertyChanged("IsPullToRefreshEnabled");
            });

            RefreshInterestedPageCommand = new Command(async () =>
            {
                await RefreshInterestedEvents();
                OnPropertyChanged("IsPullToRefreshEnabled");
            });

            // The load-more commands do not touch IsBusy or the refreshing flags. They only fetch
            // when a token is stored and only append to the current collection.
            LoadMoreUpcomingCommand = new Command(async () =>
            {
                await LoadMoreUpcomingEvents();
            });

            // All three open commands share OpenEvent and take the EventDataModel given as the
            // command parameter.
            OpenUpcomingCommand = new Command<EventDataModel>(async (EventDataModel eventDataModel) =>
            {
                await OpenEvent(eventDataModel);
            });

            LoadMorePastCommand = new Command(async () =>
            {
                await LoadMorePastEvents();
            });

            OpenPastCommand = new Command<EventDataModel>(async (EventDataModel eventDataModel) =>
            {
                await OpenEvent(eventDataModel);
            });

            LoadMoreInterestedCommand = new Command(async () =>
            {
                await LoadMoreInterestedEvents();
            });

            OpenInterestedCommand = new Command<EventDataModel>(async (EventDataModel eventDataModel) =>
            {
                await OpenEvent(eventDataModel);
            });
        }

        /// <summary>
        /// Each command is created once in the constructor; the setters are not used elsewhere in
        /// this class.
        /// </summary>
        public ICommand LoadMoreUpcomingCommand { get; set; }
        public ICommand OpenUpcomingCommand { get; set; }
        public ICommand RefreshUpcomingPageCommand { get; set; }
        public ICommand LoadMorePastCommand { get; set; }
        public ICommand OpenPastCommand { get; set; }
        public ICommand RefreshPastPageCommand { get; set; }
        public ICommand LoadMoreInterestedCommand { get; set; }
        public ICommand OpenInterestedCommand { get; set; }
        public ICommand RefreshInterestedPageCommand { get; set; }

        public ObservableCollection<EventDataModel> UpcomingEventsDataList
        {
            get => _upcomingEventsDataList;
            set => SetProperty(ref _upcomingEventsDataList, value);
        }

        public bool IsUpcomingSelected
        {
            get => _isUpcomingSelected;
            set
            {
                SetProperty(ref _isUpcomingSelected, value);
                // A true assignment after the first load queues ReloadUpcomingEvents. The check
                // runs on every assignment, even when the value is unchanged, and setting false
                // never reloads.
                if ( _isUpcomingSelected && !IsFirstLoad)
                {
                    // The reload is posted rather than awaited because a setter cannot await, so
                    // the setter returns before the reload starts.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await ReloadUpcomingEvents();
                    });
                }
            }
        }

        /// <summary>
        /// The first-page query sets this true only when a token comes back; load-more sets it to
        /// whether the newest token is non-empty.
        /// </summary>
        public bool ShowLoadMoreUpcomingButton
        {
            get => _showLoadMoreUpcomingButton;
            set => SetProperty(ref _showLoadMoreUpcomingButton, value);
        }

        public bool IsUpcomingRefreshing
        {
            get => _isUpcomingRefreshing;
            set => SetProperty(ref _isUpcomingRefreshing, value);
        }

        /// <summary>
        /// Computed from connectivity; this class raises no change notice for it.
        /// </summary>
        public bool EnableMoreUpcomingButton { get => !IsNetworkOffline; }

        public bool HasUpcomingEvents
        {
            get => _hasUpcomingEvents;
            set => SetProperty(ref _hasUpcomingEvents, value);
        }
               
        /// <summary>
        /// A null or empty value means no next page, and LoadMoreUpcomingEvents then does nothing.
        /// </summary>
        public string UpcomingNextToken
        {
            get => _upcomingNextToken;
            set => SetProperty(ref _upcomingNextToken, value);
        }

        public ObservableCollection<EventDataModel> PastEventsDataList
        {
            get => _pastEventsDataList;
            set => SetProperty(ref _pastEventsDataList, value);
        }

        public bool IsPastSelected
        {
            get => _isPastSelected;
            set 
            {
                SetProperty(ref _isPastSelected, value);
                // Same rule as the upcoming tab: a true assignment after the first load posts
                // ReloadPastEvents to the main thread.
                if (_isPastSelected && !IsFirstLoad)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await ReloadPastEvents();
                    });
                }
            }
        }

        public bool ShowLoadMorePastButton
        {
            get => _showLoadMorePastButton;
            set => SetProperty(ref _showLoadMorePastButton, value);
        }

        public bool IsPastRefreshing
        {
            get => _isPastRefreshing;
            set => SetProperty(ref _isPastRefreshing, value);
        }

        public bool EnableMorePastButton { get => !IsNetworkOffline; }

        public bool HasPastEvents
        {
            get => _hasPastEvents;
            set => SetProperty(ref _hasPastEvents, value);
        }

        /// <summary>
        /// Null or empty stops LoadMorePastEvents before it queries.
        /// </summary>
        public string PastNextToken
        {
            get => _pastNextToken;
            set => SetProperty(ref _pastNextToken, value);
        }

        public ObservableCollection<EventDataModel> InterestedEventsDataList
        {
            get => _interestedEventsDataList;
            set => SetProperty(ref _interestedEventsDataList, value);
        }

        public bool IsInterestedSelected
        {
            get => _isInterestedSelected;
            set
            {
                SetProperty(ref _isInterestedSelected, value);
                // Same rule again: a true assignment once IsFirstLoad is false posts
                // ReloadInterestedEvents.
                if (_isInterestedSelected && !IsFirstLoad)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await ReloadInterestedEvents();
                    });
                }
            }
        }

        public bool ShowLoadMoreInterestedButton
        {
            get => _showLoadMoreInterestedButton;
            set => SetProperty(ref _showLoadMoreInterestedButton, value);
        }

        public bool IsInterestedRefreshing
        {
            get => _isInterestedRefreshing;
            set => SetProperty(ref _isInterestedRefreshing, value);
        }

        public bool EnableMoreInterestedButton { get => !IsNetworkOffline; }

        public bool HasInterestedEvents
        {
            get => _hasInterestedEvents;
            set => SetProperty(ref _hasInterestedEvents, value);
        }

        /// <summary>
        /// Null or empty stops LoadMoreInterestedEvents before it queries.
        /// </summary>
        public string InterestedNextToken
        {
            get => _interestedNextToken;
            set => SetProperty(ref _interestedNextToken, value);
        }

        public string CentreName
        {
            // Null when App.RetailerInfo is null; the error handlers then substitute "N/A".
            get => App.RetailerInfo?.CentreName.ToString();
        }

        public string RetailerName
        {
            get => App.RetailerInfo?.RetailerName.ToString();
        }

        /// <summary>
        /// Pull-to-refresh is allowed only while the device is online and neither a full load nor
        /// an event navigation holds IsBusy.
        /// </summary>
        public bool IsPullToRefreshEnabled { get => !IsBusy && !IsNetworkOffline; }

        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }

        public bool IsReloading
        {
            get => _isReloading;
            set => SetProperty(ref _isReloading, value);
        }

        public bool IsFirstLoad
        {
            get => _isFirstLoad;
            set => SetProperty(ref _isFirstLoad, value);
        }

        /// <summary>
        /// Returns a completed task at once and posts the real work to the main thread, so a caller
        /// awaiting Initialize does not wait for the event queries. Inside the posted action,
        /// base.Initialize still finishes before LoadProperties begins.
        /// </summary>
        public override Task Initialize()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();
                await LoadProperties();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs a full load. All three lists are queried one after another, interested first and
        /// upcoming last, with IsBusy held for the whole span so pull-to-refresh stays off. The tab
        /// flags are set only after the data is in. On the first call IsFirstLoad blocks their
        /// reloads, but on a reconnect IsFirstLoad is already false, so the IsUpcomingSelected
        /// assignment posts one more upcoming reload.
        /// </summary>
        private async Task LoadProperties()
        {
            IsBusy = true;

            // Clears any spinner left over from a pull-to-refresh before the load starts.
            IsUpcomingRefreshing = false;
            IsPastRefreshing = false;
            IsInterestedRefreshing = false;

            NavigationBarTitle = "Events";

            await InitializeInterestedEventList();
            await InitializePastEventList();
            await InitializeUpcomingEventList();

            IsBusy = false;

            // The upcoming tab becomes the active one after every full load, including reconnects.
            IsUpcomingSelected = true;
            IsPastSelected = false;
            IsInterestedSelected = false;

            // Cleared last, so none of the three tab assignments above triggers a reload on the
            // first pass.
            IsFirstLoad = false;
        }

        /// <summary>
        /// Pull-to-refresh handler for the upcoming tab. All three refreshing flags are cleared
        /// first, even when offline, so no spinner stays on. Then the first page is re-queried.
        /// Because the collection is replaced, earlier load-more pages disappear.
        /// </summary>
        private async Task RefreshUpcomingEvents()
        {
            IsUpcomingRefreshing = false;
            IsPastRefreshing = false;
            IsInterestedRefreshing = false;

            if ( IsNetworkOffline )
                return;
            // On iOS the old items are removed from the bound collection before the query. On
            // other platforms the old list stays visible until the new collection replaces it.
            if ( Device.RuntimePlatform == "iOS" )
            {
                ClearUpcomingEventsList();
            }
            await InitializeUpcomingEventList();
        }

        /// <summary>
        /// Same steps as RefreshUpcomingEvents, applied to the past tab.
        /// </summary>
        private async Task RefreshPastEvents()
        {
            IsUpcomingRefreshing = false;
            IsPastRefreshing = false;
            IsInterestedRefreshing = false;


            if (IsNetworkOffline)
                return;

            if ( Device.RuntimePlatform == "iOS" )
            {
                ClearPastEventsList();
            }
            await InitializePastEventList();
        }

        /// <summary>
        /// Same steps as RefreshUpcomingEvents, applied to the interested tab.
        /// </summary>
        private async Task RefreshInterestedEvents()
        {
            IsUpcomingRefreshing = false;
            IsPastRefreshing = false;
            IsInterestedRefreshing = false;

            if (IsNetworkOffline)
                return;

            if ( Device.RuntimePlatform == "iOS" )
            {
                ClearInterestedEventsList();
            }
            await InitializeInterestedEventList();
        }

        /// <summary>
        /// Runs when the upcoming tab is selected after the first load. It differs from
        /// RefreshUpcomingEvents only by holding IsReloading true around the query. An offline
        /// return leaves IsReloading unchanged.
        /// </summary>
        private async Task ReloadUpcomingEvents()
        {
            IsUpcomingRefreshing = false;
            IsPastRefreshing = false;
            IsInterestedRefreshing = false;

            if ( IsNetworkOffline )
                return;
            
            //show hourglass view on update events
            IsReloading = true;

            if ( Device.RuntimePlatform == "iOS" )
            {
                ClearUpcomingEventsList();
            }
            await InitializeUpcomingEventList();

            IsReloading = false;
        }

        /// <summary>
        /// Past-tab version of ReloadUpcomingEvents, with the same IsReloading span and offline
        /// return.
        /// </summary>
        private async Task ReloadPastEvents()
        {
            IsUpcomingRefreshing = false;
            IsPastRefreshing = false;
            IsInterestedRefreshing = false;


            if (IsNetworkOffline)
                return;

            //show hourglass view on update events
            IsReloading = true;

            if ( Device.RuntimePlatform == "iOS" )
            {
                ClearPastEventsList();
            }
            await InitializePastEventList();

            IsReloading = false;
        }

        /// <summary>
        /// Interested-tab version of ReloadUpcomingEvents, with the same IsReloading span and
        /// offline return.
        /// </summary>
        private async Task ReloadInterestedEvents()
        {
            IsUpcomingRefreshing = false;
            IsPastRefreshing = false;
            IsInterestedRefreshing = false;


            if (IsNetworkOffline)
                return;

            //show hourglass view on update events
            IsReloading = true;

            if ( Device.RuntimePlatform == "iOS" )
            {
                ClearInterestedEventsList();
            }
            await InitializeInterestedEventList();

            IsReloading = false;
        }

        /// <summary>
        /// Empties the current instance in place, unlike InitializeUpcomingEventList, which swaps
        /// in a new instance.
        /// </summary>
        private void ClearUpcomingEventsList()
        {
            UpcomingEventsDataList.Clear();
        }

        /// <summary>
        /// Replaces the upcoming collection with a freshly queried first page and sets
        /// HasUpcomingEvents from whether it holds any items. The query returns an empty collection
        /// when its call throws, so a failed query leaves the tab with no events and
        /// HasUpcomingEvents false.
        /// </summary>
        private async Task InitializeUpcomingEventList()
        {
            ObservableCollection<EventDataModel> upcomingEventsDataList = await QueryUpcomingEventsData();

            if (upcomingEventsDataList != null)
            {
                UpcomingEventsDataList = upcomingEventsDataList;
                HasUpcomingEvents = UpcomingEventsDataList.Any();
            }
        }

        private void ClearPastEventsList()
        {
            PastEventsDataList.Clear();
        }

        /// <summary>
        /// Same replace-and-flag step for the past tab, fed by QueryPastEventsData.
        /// </summary>
        private async Task InitializePastEventList()
        {
            ObservableCollection<EventDataModel> pastEventsDataList = await QueryPastEventsData();

            if (pastEventsDataList != null)
            {
                PastEventsDataList = pastEventsDataList;
                HasPastEvents = PastEventsDataList.Any();
            }
        }

        private void ClearInterestedEventsList()
        {
            InterestedEventsDataList.Clear();
        }

        /// <summary>
        /// Same replace-and-flag step for the interested tab, fed by QueryInterestedEventsData.
        /// </summary>
        private async Task InitializeInterestedEventList()
        {
            ObservableCollection<EventDataModel> interestedEventsDataList = await QueryInterestedEventsData();

            if ( interestedEventsDataList != null )
            {
                InterestedEventsDataList = interestedEventsDataList;
                HasInterestedEvents = InterestedEventsDataList.Any();
            }
        }
        /// <summary>
        /// On reconnect this reruns the full LoadProperties (all three lists plus the tab reset)
        /// before re-raising IsPullToRefreshEnabled. Going offline only re-raises that property.
        /// Being async void, its caller cannot await the reload.
        /// </summary>
        public async override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            if (isOnline)
                await LoadProperties();
            OnPropertyChanged("IsPullToRefreshEnabled");
        }

        /// <summary>
        /// Fetches the first upcoming page for a window from one day before now to ten years ahead,
        /// both as UTC round-trip ("o") strings, with the false flag and an empty token where
        /// load-more passes the stored one. Each EventData is copied into a new EventDataModel. A
        /// collection is always returned, empty when the response, its event list or the call is
        /// missing or fails.
        /// </summary>
        private async Task<ObservableCollection<EventDataModel>> QueryUpcomingEventsData()
        {
            ObservableCollection<EventDataModel> upcomingEventsDataList = new ObservableCollection<EventDataModel>();
            try
            {
                // Clears earlier entries so the error list reflects only this query.
                ClearErrors();

                // The one-day-back start matches the past tab's end, so both tabs share the same
                // boundary. For example, an event twelve hours old falls inside this window, not
                // the past one.
                string startDate = DateTime.UtcNow.AddDays(-1).ToString("o");
                string endDate = DateTime.UtcNow.AddYears(10).ToString("o");

                EventsData upcomingEventsData = await _graphQLManager.QueryEventsData(startDate, endDate, false, string.Empty);

                if ( upcomingEventsData != null )
                {
                    // A non-empty token turns the load-more button on and stores the token. An
                    // empty token leaves both ShowLoadMoreUpcomingButton and UpcomingNextToken as
                    // they were, because neither is reset here.
                    if ( !string.IsNullOrEmpty(upcomingEventsData.NextToken) )
                    {
                        ShowLoadMoreUpcomingButton = true;
                        UpcomingNextToken = upcomingEventsData.NextToken;
                    }

                    List<EventData> upcomingEvents = upcomingEventsData.Events;

                    if ( upcomingEvents != null && upcomingEvents.Any() )
                    {
                        foreach ( EventData upcomingEvent in upcomingEvents )
                        {
                            // The eight fields are copied one to one from the server record into
                            // the view model.
                            EventDataModel eventData = new EventDataModel()
                            {
                                CentreGuid = upcomingEvent.CentreGuid,
                                EventId = upcomingEvent.EventId,
                                Title = upcomingEvent.Title,
                                Description = upcomingEvent.Description,
                                StartDate = upcomingEvent.StartDate,
                                EndDate = upcomingEvent.EndDate,
                                EventType = upcomingEvent.EventType,
                                ImageS3Key = upcomingEvent.ImageS3Key
                            };

                            upcomingEventsDataList.Add(eventData);
                        }
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                // An unauthorized error shows the alert and logs the user out. The method then
                // returns whatever was collected, which is normally empty.
                await ShowAuthenticationPage();
            }
            catch (Exception ex)
            {
                // Other failures are logged and added to the error list along with the user's
                // email, centre and retailer, each falling back to "N/A" when unavailable.
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
            }

            return upcomingEventsDataList;
        }

        /// <summary>
        /// Appends the next upcoming page using the stored token, with the same date window and
        /// flag as the first page. Nothing happens when no token is stored.
        /// </summary>
        private async Task LoadMoreUpcomingEvents()
        {
            if ( !string.IsNullOrEmpty(UpcomingNextToken) )
            {
                try
                {
                    ClearErrors();

                    string startDate = DateTime.UtcNow.AddDays(-1).ToString("o");
                    string endDate = DateTime.UtcNow.AddYears(10).ToString("o");

                    EventsData upcomingEventsData = await _graphQLManager.QueryEventsData(startDate, endDate, false, UpcomingNextToken);

                    if ( upcomingEventsData != null )
                    {
                        // Here the button and token always follow the response. With a token, the
                        // button shows and the token is stored. The next response without one
                        // hides the button and stores the empty value, which makes any later call
                        // a no-op.
                        ShowLoadMoreUpcomingButton = !string.IsNullOrEmpty(upcomingEventsData.NextToken);
                        UpcomingNextToken = upcomingEventsData.NextToken;

                        List<EventData> upcomingEvents = upcomingEventsData.Events;

                        if ( upcomingEvents != null && upcomingEvents.Any() )
                        {
                            foreach ( EventData upcomingEvent in upcomingEvents )
                            {
                                EventDataModel eventData = new EventDataModel()
                                {
                                    CentreGuid = upcomingEvent.CentreGuid,
                                    EventId = upcomingEvent.EventId,
                                    Title = upcomingEvent.Title,
                                    Description = upcomingEvent.Description,
                                    StartDate = upcomingEvent.StartDate,
                                    EndDate = upcomingEvent.EndDate,
                                    EventType = upcomingEvent.EventType,
                                    ImageS3Key = upcomingEvent.ImageS3Key
                                };

                                // Items are added only to a collection that already has entries.
                                // If the current list is empty, the page is dropped even though
                                // the token has moved on.
                                if ( UpcomingEventsDataList != null && UpcomingEventsDataList.Any() )
                                {
                                    UpcomingEventsDataList.Add(eventData);
                                }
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
                    InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                    {
                        UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                        CentreName = CentreName ?? "N/A",
                        RetailerName = RetailerName ?? "N/A"
                    };

                    _errorLogger.Log(ex);
                    AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
                }
            }
        }

        /// <summary>
        /// Fetches the first past page for a window from ten years back to one day before now, with
        /// the flag true and an empty token. Mapping and error handling match the upcoming query.
        /// </summary>
        private async Task<ObservableCollection<EventDataModel>> QueryPastEventsData()
        {
            ObservableCollection<EventDataModel> pastEventsDataList = new ObservableCollection<EventDataModel>();
            try
            {
                ClearErrors();

                string startDate = DateTime.UtcNow.AddYears(-10).ToString("o");
                string endDate = DateTime.UtcNow.AddDays(-1).ToString("o");

                EventsData pastEventsData = await _graphQLManager.QueryEventsData(startDate, endDate, true, string.Empty);

                if ( pastEventsData != null )
                {
                    // Same token rule as the upcoming query: only a non-empty token updates
                    // ShowLoadMorePastButton and PastNextToken.
                    if ( !string.IsNullOrEmpty(pastEventsData.NextToken) )
                    {
                        ShowLoadMorePastButton = true;
                        PastNextToken = pastEventsData.NextToken;
                    }

                    List<EventData> pastEvents = pastEventsData.Events;

                    if ( pastEvents != null && pastEvents.Any() )
                    {
                        foreach ( EventData pastEvent in pastEvents )
                        {
                            EventDataModel eventData = new EventDataModel()
                            {
                                CentreGuid = pastEvent.CentreGuid,
                                EventId = pastEvent.EventId,
                                Title = pastEvent.Title,
                                Description = pastEvent.Description,
                                StartDate = pastEvent.StartDate,
                                EndDate = pastEvent.EndDate,
                                EventType = pastEvent.EventType,
                                ImageS3Key = pastEvent.ImageS3Key
                            };
                            pastEventsDataList.Add(eventData);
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
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
            }

            return pastEventsDataList;
        }

        /// <summary>
        /// Past-tab counterpart of LoadMoreUpcomingEvents. It reuses the past window and the true
        /// flag and passes the stored token.
        /// </summary>
        private async Task LoadMorePastEvents()
        {
            if (!string.IsNullOrEmpty(PastNextToken))
            {
                try
                {
                    ClearErrors();

                    string startDate = DateTime.UtcNow.AddYears(-10).ToString("o");
                    string endDate = DateTime.UtcNow.AddDays(-1).ToString("o");

                    EventsData pastEventsData = await _graphQLManager.QueryEventsData(startDate, endDate, true, PastNextToken); 

                    if (pastEventsData != null)
                    {
                        // The button and token follow every response, so an empty token hides the
                        // button and stops later load-more calls.
                        ShowLoadMorePastButton = !string.IsNullOrEmpty(pastEventsData.NextToken);
                        PastNextToken = pastEventsData.NextToken;

                        List<EventData> pastEvents = pastEventsData.Events;

                        if (pastEvents != null && pastEvents.Any())
                        {
                            foreach (EventData pastEvent in pastEvents)
                            {
                                EventDataModel eventData = new EventDataModel()
                                {
                                    CentreGuid = pastEvent.CentreGuid,
                                    EventId = pastEvent.EventId,
                                    Title = pastEvent.Title,
                                    Description = pastEvent.Description,
                                    StartDate = pastEvent.StartDate,
                                    EndDate = pastEvent.EndDate,
                                    EventType = pastEvent.EventType,
                                    ImageS3Key = pastEvent.ImageS3Key
                                };
                                // As on the upcoming tab, a page is appended only when the past
                                // list already has items.
                                if (PastEventsDataList != null && PastEventsDataList.Any())
                                {
                                    PastEventsDataList.Add(eventData);
                                }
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
                    InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                    {
                        UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                        CentreName = CentreName ?? "N/A",
                        RetailerName = RetailerName ?? "N/A"
                    };

                    _errorLogger.Log(ex);
                    AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
                }
            }
        }

        /// <summary>
        /// Fetches the first interested page through QueryThumbedEventsData rather than
        /// QueryEventsData. The window runs from one month before now to ten years ahead, which
        /// reaches further back than the upcoming tab's one day.
        /// </summary>
        private async Task<ObservableCollection<EventDataModel>> QueryInterestedEventsData()
        {
            ObservableCollection<EventDataModel> interestedEventsDataList = new ObservableCollection<EventDataModel>();
            try
            {
                ClearErrors();

                string startDate = DateTime.UtcNow.AddMonths(-1).ToString("o");
                string endDate = DateTime.UtcNow.AddYears(10).ToString("o");

                EventsData interestedEventsData = await _graphQLManager.QueryThumbedEventsData(startDate, endDate, false, string.Empty);

                if (interestedEventsData != null)
                {
                    // Same token rule: an empty token leaves the interested button flag and stored
                    // token unchanged.
                    if (!string.IsNullOrEmpty(interestedEventsData.NextToken))
                    {
                        ShowLoadMoreInterestedButton = true;
                        InterestedNextToken = interestedEventsData.NextToken;
                    }

                    List<EventData> interestedEvents = interestedEventsData.Events;

                    if (interestedEvents != null && interestedEvents.Any())
                    {
                        foreach (EventData interestedEvent in interestedEvents)
                        {
                            EventDataModel eventData = new EventDataModel()
                            {
                                CentreGuid = interestedEvent.CentreGuid,
                                EventId = interestedEvent.EventId,
                                Title = interestedEvent.Title,
                                Description = interestedEvent.Description,
                                StartDate = interestedEvent.StartDate,
                                EndDate = interestedEvent.EndDate,
                                EventType = interestedEvent.EventType,
                                ImageS3Key = interestedEvent.ImageS3Key
                            };
                            interestedEventsDataList.Add(eventData);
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
                InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
            }

            return interestedEventsDataList;
        }

        /// <summary>
        /// Interested-tab counterpart of the other load-more methods. It passes the stored token to
        /// QueryThumbedEventsData with the one-month-back window.
        /// </summary>
        private async Task LoadMoreInterestedEvents()
        {
            if ( !string.IsNullOrEmpty(InterestedNextToken) )
            {
                try
                {
                    ClearErrors();

                    string startDate = DateTime.UtcNow.AddMonths(-1).ToString("o");
                    string endDate = DateTime.UtcNow.AddYears(10).ToString("o");

                    EventsData interestedEventsData = await _graphQLManager.QueryThumbedEventsData(startDate, endDate, false, InterestedNextToken);

                    if ( interestedEventsData != null )
                    {
                        // The button and token follow every response; an empty token hides the
                        // button and makes the next call return early.
                        ShowLoadMoreInterestedButton = !string.IsNullOrEmpty(interestedEventsData.NextToken);
                        InterestedNextToken = interestedEventsData.NextToken;

                        List<EventData> interestedEvents = interestedEventsData.Events;

                        if ( interestedEvents != null && interestedEvents.Any() )
                        {
                            foreach ( EventData interestedEvent in interestedEvents )
                            {
                                EventDataModel eventData = new EventDataModel()
                                {
                                    CentreGuid = interestedEvent.CentreGuid,
                                    EventId = interestedEvent.EventId,
                                    Title = interestedEvent.Title,
                                    Description = interestedEvent.Description,
                                    StartDate = interestedEvent.StartDate,
                                    EndDate = interestedEvent.EndDate,
                                    EventType = interestedEvent.EventType,
                                    ImageS3Key = interestedEvent.ImageS3Key,
                                };
                                // A page is appended only when the interested list already has
                                // items; otherwise it is dropped while the token still moves on.
                                if ( InterestedEventsDataList != null && InterestedEventsDataList.Any() )
                                {
                                    InterestedEventsDataList.Add(eventData);
                                }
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
                    InfoPopupDialogParam infoParam = new InfoPopupDialogParam()
                    {
                        UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                        CentreName = CentreName ?? "N/A",
                        RetailerName = RetailerName ?? "N/A"
                    };

                    _errorLogger.Log(ex);
                    AddToErrorMessageList(infoParam, new string[] { ex.Message }, "");
                }
            }

        }

        /// <summary>
        /// Wraps the navigation in IsBusy, which also turns pull-to-refresh off while the push is
        /// awaited. The tapped model reaches the event page inside an EventPageParam.
        /// </summary>
        private async Task OpenEvent(EventDataModel eventDataModel)
        {
            IsBusy = true;

            EventPageParam param = new EventPageParam() { EventDataModel = eventDataModel };
            await _navigationService.PushToEventPage(param);

            IsBusy = false;
        }

        /// <summary>
        /// Used by every query path on an unauthorized error. The alert is awaited first, so logout
        /// through the base class's ProcessUserLogout starts only after the user dismisses it.
        /// </summary>
        private async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
            await ProcessUserLogout(_userLoginService);
        }
    }
}

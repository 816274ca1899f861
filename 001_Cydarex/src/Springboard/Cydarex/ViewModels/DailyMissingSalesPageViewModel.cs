/*
 * Drives a sales history screen that shows, month by month, which days still lack a daily sales
 * entry. On load it first asks the entries manager whether last week's entries are complete. It
 * passes that flag into the fetch of month calendars, picks the month to show, and then rebuilds
 * the carousel indicator list to match. Tapping a day stores its date and opens the entry page for
 * that day; when an amendment message later arrives, the reload returns to the month holding that
 * stored date instead of the latest month. Calendar column headers are built once in the
 * constructor, rotated to start on the retailer's configured first day of the week.
 */
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Managers;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.Enums;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Implements IMessageSubscriber so the messaging hub can call OnMessageReceived for the two
    /// keys subscribed in the constructor, with SubscriberId naming this subscriber.
    /// </summary>
    public class DailyMissingSalesPageViewModel : PageViewModelBase, IMessageSubscriber
    {
        #region Dependencies

        private readonly IUserInfoManager _userInfoManager;
        private readonly IDailyEntriesManager _entriesManager;
        private readonly INavigationService _navigation;
        private readonly IMessagingHub _messagingHub;
        private readonly IUserLoginService _userLoginService;
        private readonly IUserDialogs _userDialogs;
        #endregion

        #region Data Members

        private DayOfWeek _settingsFirstDayOfWeek;
        /// <summary>
        /// Date of the day last tapped for entry; it is kept after navigation so an amendment
        /// reload can reselect the month containing it.
        /// </summary>
        private DateTime? _selectedDateForSubmission;
        private bool _isRefreshing;
        private int _totalCarouselPageCount;
        private IEnumerable<DateTime> _datesWithMissingEnty = new List<DateTime>();
        /// <summary>
        /// Short day names indexed by the DayOfWeek integer value, so Sunday is 0 and Saturday is
        /// 6; FillWeekHeader walks it as a ring.
        /// </summary>
        private static string[] _dayOfWeekHeaderList = new[] { "Su", "M", "Tu", "W", "Th", "F", "Sa" };
        /// <summary>
        /// Filled once in the constructor with exactly seven entries, which the seven header
        /// properties index directly from 0 to 6.
        /// </summary>
        private List<string> _weekHeaderList = new List<string>();
        private List<MissingDataMonthCalendarModel> _missingDataMonthList = new List<MissingDataMonthCalendarModel>();
        private MissingDataMonthCalendarModel _selectedMonthData;
        private List<CarouselSelectedIndicatorItemModel> _carouselIndicatorList = new List<CarouselSelectedIndicatorItemModel>();
        private string _navigationBarTitle;
        private int _indicatorSelectedIndex;
        #endregion

        public DailyMissingSalesPageViewModel(IOrientationHandler orientationHandler,
                                              IUserInfoManager userInfoManager,
                                              IUserDialogs userDialogs,
                                              INavigationService navigation,
                                              IMessagingHub messagingHub,
                                              IUserLoginService userLoginService,
                                              IDailyEntriesManager entriesManager)
            : base(navigation, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _entriesManager = entriesManager;
            _navigation = navigation;
            _messagingHub = messagingHub;
            _userLoginService = userLoginService;
            _userDialogs = userDialogs;


            RotatePortait();
            ShowNavigationBar = true;

            //  Subscribe to Messages
            messagingHub.Subscribe(this, new List<string>() { "ReloadHistoricalSalesPage", "AmendmentOfHistorySalesEntry" });

            // Read before FillWeekHeader because the header rotation starts from this value.
            _settingsFirstDayOfWeek = ((DailySalesRetailerEntity)App.RetailerInfo).FirstDayOfWeek;
            FillWeekHeader();

            // Pull-to-refresh always reloads with the latest-month default and never uses the
            // stored submission date.
            RefreshPageCommand = new Command(async () => await LoadProperties(isAfterEntrySubmission: false));
            NavigateToEntryPageCommand = new Command<MissingDataItemDayInfo>(async (info) => await OnNavigateToEntryPage(info));
        }


        #region Getters and Setters
        public ICommand RefreshPageCommand { get; set; }
        public ICommand NavigateToEntryPageCommand { get; set; }
        public List<MissingDataMonthCalendarModel> MissingDataMonthList
        {
            get => _missingDataMonthList;
            set => SetProperty(ref _missingDataMonthList, value);
        }
        public string FirstDayOfWeekHeader => _weekHeaderList[0];
        public string SecondDayOfWeekHeader => _weekHeaderList[1];
        public string ThirdDayOfWeekHeader => _weekHeaderList[2];
        public string FourthDayOfWeekHeader => _weekHeaderList[3];
        public string FifthDayOfWeekHeader => _weekHeaderList[4];
        public string SixthDayOfWeekHeader => _weekHeaderList[5];
        public string SeventhDayOfWeekHeader => _weekHeaderList[6];
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }
        public int TotalCarouselPageCount
        {
            get => _totalCarouselPageCount;
            set => SetProperty(ref _totalCarouselPageCount, value);
        }
        public int CurrentCarouselPageIndex
        {
            // One-based position of the selected month for the carousel counter. A selected month
            // that is not in the list gives IndexOf -1, so the counter shows 0, the same as for a
            // null list.
            get => MissingDataMonthList == null ? 0 : (MissingDataMonthList.ToList().IndexOf(SelectedMonthData) + 1);
        }
        public MissingDataMonthCalendarModel SelectedMonthData
        {
            get => _selectedMonthData;
            set
            {
                SetProperty(ref _selectedMonthData, value);
                // CurrentCarouselPageIndex is computed from the selection, so its change must be
                // raised here or the counter would show a stale value.
                OnPropertyChanged(nameof(CurrentCarouselPageIndex));
            }
        }
        public string CentreName => App.RetailerInfo?.CentreName;
        public string RetailerName => App.RetailerInfo?.RetailerName;
        public string SubscriberId => nameof(DailyMissingSalesPageViewModel);
        /// <summary>
        /// Computed rather than stored, so views only see a new value when its change is raised, as
        /// OnConnectivityStateChanged does.
        /// </summary>
        public bool IsPullToRefreshEnabled => !IsBusy && !IsNetworkOffline;
        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }
        #endregion

        #region Helpers

        public override Task Initialize()
        {
            // Loading is scheduled on the UI thread and not awaited. The returned task completes
            // at once, before the base initialization and data load have run.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await base.Initialize();
                await LoadProperties(isAfterEntrySubmission: false);
            });

            return Task.CompletedTask;
        }
        public List<CarouselSelectedIndicatorItemModel> CarouselIndicatorList
        {
            get => _carouselIndicatorList;
            set => SetProperty(ref _carouselIndicatorList, value);
        }
        public int IndicatorSelectedIndex
        {
            get => _indicatorSelectedIndex;
            set => SetProperty(ref _indicatorSelectedIndex, value);
        }
        #endregion

        #region Workflow Methods
        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        private async Task LoadProperties(bool isAfterEntrySubmission)
        {
            // Cleared first so a pull-to-refresh spinner stops as soon as the reload begins; busy
            // state is tracked separately through IsBusy in the fetch helpers.
            IsRefreshing = false;

            NavigationBarTitle = "Sales History";

            // Computed before the month fetch because the result is passed into
            // FetchMissingSalesCalendarItemList.
            bool isCompleteLastWeek = await IsCompleteLastWeekDayEntries();

            await FillMissingDataInfo(isCompleteLastWeek);


            // if already submitted then navigate to the month that has the selected date. Otherwise default to the latest month that has entries
            if (isAfterEntrySubmission && _selectedDateForSubmission.HasValue && MissingDataMonthList.Any())
            {
                // If no month matches the stored date's month and year, the selection becomes
                // null, no indicator is marked selected and the page counter shows 0. The early
                // return skips the latest-month default below.
                SelectedMonthData = MissingDataMonthList.FirstOrDefault(c => c.Month == _selectedDateForSubmission.Value.Month &&
                                                                                  c.Year == _selectedDateForSubmission.Value.Year);
                FillCarouselIndicator(MissingDataMonthList);
                return;
            }

            // The manager chooses the default month. When it returns null, SelectedMonthData is
            // left unchanged.
            MissingDataMonthCalendarModel latest = _entriesManager.ExtractLatestMissingMonthData(MissingDataMonthList);
            if (latest != null)
            {
                SelectedMonthData = latest;
            }

            // Built after the selection is set because each indicator's IsSelected is computed
            // from SelectedMonthData.
            FillCarouselIndicator(MissingDataMonthList);
        }

        private async Task<bool> IsCompleteLastWeekDayEntries()
        {
            // GetLastWeekDayEntries returns null after any caught error, so the list handed to the
            // completeness check can be null.
            List<DayEntryEntity> lastWeekEntries = (await GetLastWeekDayEntries())?.ToList();
            return lastWeekEntries.IsCompleteDailySalesEntryForTheWeek();
        }

        private void FillWeekHeader()
        {
            int counter = 0;
            // Example: with Monday (1) as the first day, the loop adds M, Tu, W, Th, F and Sa,
            // then wraps from 6 to 0 and adds Su last.
            int currentDayOfWeek = (int)_settingsFirstDayOfWeek;

            // get all 7 days of the week while maintaining the day order starting from the user settings' first day of week
            while (counter < 7)
            {
                _weekHeaderList.Add(_dayOfWeekHeaderList[currentDayOfWeek]);

                currentDayOfWeek++;
                if (currentDayOfWeek > 6) // Sunday
                {
                    currentDayOfWeek = 0; // reset to zero to start back at Sunday
                }
                counter++;
            }
        }

        private async Task<IEnumerable<DayEntryEntity>> GetLastWeekDayEntries()
        {
            try
            {
                // Errors from an earlier load are cleared before this fetch. Any error this call
                // records can still be wiped by FillMissingDataInfo, which calls ClearErrors after
                // a successful month fetch.
                IsBusy = true;
                ClearErrors();

                IEnumerable<DayEntryEntity> lastWeekEntry = await _entriesManager.FetchLastWeekDayEntries();
                return lastWeekEntry;
            }
            catch (UnAuthorizedException)
            {
                // An unauthorized response shows an alert and then logs the user out, after which
                // the method falls through to return null.
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated,
                                              ErrorMessageConstants.TitleApiRequest);

                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex) // Just to log errors only - Do nothing
            {
                // Other failures are logged and queued as error messages with user and retailer
                // context, using N/A for missing values. Queued messages then block
                // OnNavigateToEntryPage through HasError.
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }

            // Reached only when an exception was caught.
            return null;
        }

        private async Task FillMissingDataInfo(bool isCompleteLastWeekEntries)
        {
            try
            {
                IsBusy = true;
                // The list is emptied before fetching so a failed fetch leaves an empty calendar
                // rather than the previous months.
                ClearData();

                IEnumerable<MissingDataMonthCalendarModel> missingSalesData = await _entriesManager.FetchMissingSalesCalendarItemList(isCompleteLastWeekEntries);
                MissingDataMonthList = missingSalesData?.ToList();

                // Sets the carousel page total that is shown alongside the one-based
                // CurrentCarouselPageIndex.
                TotalCarouselPageCount = MissingDataMonthList.Count();

                ClearErrors();
            }
            catch (UnAuthorizedException)
            {
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated,
                                              ErrorMessageConstants.TitleApiRequest);

                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex) // Just to log errors only - Do nothing
            {
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnNavigateToEntryPage(MissingDataItemDayInfo selectedMissingDataItem)
        {
            // Taps are ignored while offline or while error messages from a previous load are
            // still pending.
            if (IsNetworkOffline) return;
            if (HasError()) return;

            try
            {
                IsBusy = true;

                DateTime? selectedEntryDate = selectedMissingDataItem.EntryDate;

                // Saved before navigating so the AmendmentOfHistorySalesEntry reload can reopen
                // this day's month.
                _selectedDateForSubmission = selectedEntryDate;

                //  fetch day entries of the whole period since entry page handles everything in one
                IEnumerable<DayEntryEntity> periodDayEntries = await _entriesManager.FetchDayEntries(selectedEntryDate.Value);

                // Days that are not missing open read-only. The entry whose date equals the tapped
                // date is preselected, or null if none matches. Both refresh flags are set to true
                // so that, after a submission, this page and the menu get refreshed.
                EntryAmendmentPageParam param = new()
                {
                    IsReadOnlyMode = !selectedMissingDataItem.IsMissing,
                    SelectedDayEntry = periodDayEntries.FirstOrDefault(c => c.EntryDate == selectedEntryDate),
                    RefreshMissingSalesPageOnPostSubmission = true,
                    RefreshMenuOnPostSubmission = true
                };

                await _navigation.PushToEntryPage(param);

                ClearErrors();
            }
            catch (UnAuthorizedException)
            {
                // The alert uses TitleUnauthenticated here, while the two fetch helpers use
                // TitleApiRequest.
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated,
                                              ErrorMessageConstants.TitleUnauthenticated);

                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex) // Just to log errors only - Do nothing
            {
                InfoPopupDialogParam infoParam = new()
                {
                    UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                    CentreName = CentreName ?? "N/A",
                    RetailerName = RetailerName ?? "N/A"
                };

                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ClearData()
        {
            MissingDataMonthList = new List<MissingDataMonthCalendarModel>();
        }

        private bool HasError()
        {
            // The first test is true whenever DialogParam exists, because the nullable bool is
            // null only when DialogParam is null. The second test then requires at least one
            // message.
            return DialogParam?.Messages.Any() != null && DialogParam.Messages.Any();
        }

        private void FillCarouselIndicator(List<MissingDataMonthCalendarModel> missingSalesData)
        {
            // Tracks the loop position so it can be compared with the selected month's position in
            // MissingDataMonthList.
            int index = 0;
            List<CarouselSelectedIndicatorItemModel> tempList = new();

            foreach (MissingDataMonthCalendarModel month in missingSalesData)
            {
                var monthName = DateTimeUtil.GetMonthShortName(month.Month);
                var year = month.Year.ToString();

                // Text joins the short month name and the year with a hyphen. IsCompleted is true
                // only when the manager reports no missing day entry in that month.
                CarouselMonthSelectedIndicatorItemModel tempItem = new()
                {
                    Text = $"{monthName}-{year}",
                    MonthText = monthName,
                    YearText = year,
                    IsSelected = index == MissingDataMonthList.IndexOf(SelectedMonthData),
                    IsCompleted = !_entriesManager.MissingDataMonthHasMissingDayEntry(month),
                };

                tempList.Add(tempItem);
                index++;
            }

            // The list is replaced as a whole, so bound views get a single change notification
            // instead of one per item.
            CarouselIndicatorList = tempList;
        }


        public async Task OnMessageReceived(string messageKey, object parameter = null)
        {
            // A plain reload defaults to the latest month, while an amendment reload returns to
            // the month of the date last tapped. Any other key is ignored.
            switch (messageKey)
            {
                case "ReloadHistoricalSalesPage":
                    await LoadProperties(isAfterEntrySubmission: false);
                    break;
                case "AmendmentOfHistorySalesEntry":
                    await LoadProperties(isAfterEntrySubmission: true);
                    break;

            }



        }

        #endregion


    }
}

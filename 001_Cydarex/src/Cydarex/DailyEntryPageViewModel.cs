/*
 * Drives a page for entering a week of daily sales, one DayEntryEntity per day, shown in a
 * carousel with a row of day indicators. InitializeWithParam reorders each day's inputs, stores
 * the entries and the selected day, and then builds and colors the indicators. After that, each
 * value change or closed-state change on the selected day reapplies the tolerance or closed rules
 * to its inputs, recolors its indicator, updates the progress text and saves the day to the
 * entries manager's cache. Submission is enabled only when seven days count as complete and the
 * device is online. Submitting sends the week, broadcasts refresh messages, and then either opens
 * the happiness question page or pops back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Exceptions;
using Cydarex.Extensions;
using Cydarex.Infrastructure;
using Cydarex.Managers;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class DailyEntryPageViewModel : PageViewModelBase, IInitializable<EntryPageParam>
    {
        /// <summary>
        /// Types 5 and 6 mark the closed-flag input and the manual-notes input in each day's
        /// EntryInputItemDataList. Both keep their value when a day is closed, and notes also stay
        /// editable and are placed last in the form.
        /// </summary>
        const int ManualNotesEntryType = 6;
        const int ClosedEntryType = 5;

        readonly IKeyboardHelper _keyboardHelper;
        readonly IUserInfoManager _userInfoManager;
        readonly IDailyEntriesManager _entriesManager;
        readonly INavigationService _navigationService;
        readonly IGraphQLManager _graphQLManager;
        readonly IMessagingHub _messagingHub;
        readonly IUserLoginService _userLoginService;
        readonly IUserDialogs _userDialogs;

        private DayEntryEntity _selectedDayEntry;
        private List<DayEntryEntity> _daySalesEntries = new List<DayEntryEntity>();

        /// <summary>
        /// These three flags are copied from the page parameter and decide which refresh messages
        /// are broadcast after submission and when leaving the page.
        /// </summary>
        private bool _refreshMenuOnPostSubmission;
        private bool _refreshMissingSalesPageOnPostSubmission;
        private bool _refreshOutstandingCountsOnBack;

        /// <summary>
        /// Holds one indicator per entry in DaySalesEntries, in the same order, so an entry's list
        /// index is also its indicator's index.
        /// </summary>
        private List<CarouselSelectedIndicatorItemModel> _carouselIndicatorList = new List<CarouselSelectedIndicatorItemModel>();
        private int _indicatorSelectedIndex;
        private ActiveHappinessQuestionData _activeHappinessQuestionData;
        private string _submittedEntriesProgressText;
        private string _navigationBarTitle;

        public DailyEntryPageViewModel(IOrientationHandler orientationHandler,
                                       IKeyboardHelper keyboardHelper,
                                       IUserInfoManager userInfoManager,
                                       IMessagingHub messagingHub,
                                       IUserLoginService userLoginService,
                                       IUserDialogs userDialogs,
                                       IDailyEntriesManager entriesManager,
                                       IGraphQLManager graphQLManager,
                                       INavigationService navigationService) 
            : base(navigationService, orientationHandler)
        {
            _keyboardHelper = keyboardHelper;
            _userInfoManager = userInfoManager;
            _messagingHub = messagingHub;
            _userLoginService = userLoginService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
            _entriesManager = entriesManager;
            _graphQLManager = graphQLManager;

            RotatePortait();

            ShowNavigationBar = true;

            FriendlyErrorMessage = ErrorMessageConstants.MessageGenericRetryAgain;

            SubmitCommand = new Command(async () => await OnSubmitDayEntriesOfWeek());
            InfoTappedCommand = new Command<string>(OnInfoTapped);
            BroadcastClosedStateCommand = new Command(ShowCloseStatusForSelectedDay);
            BroadcastValueChangeCommand = new Command(OnEntryValueChanged);
            CarouselItemDisappearCommand = new Command(OnCarouselItemDisappear);
        }

        public ICommand BroadcastValueChangeCommand { get; set; }

        public ICommand BroadcastClosedStateCommand { get; set; }

        public ICommand InfoTappedCommand { get; set; }

        public ICommand SubmitCommand { get; set; }

        public ICommand CarouselItemDisappearCommand { get; set; }
        /// <summary>
        /// A new list is built from the constant options on every read.
        /// </summary>
        public List<string> ReasonOptions => AppConstants.OutOfToleranceReasonOptions.ToList();

        public List<CarouselSelectedIndicatorItemModel> CarouselIndicatorList
        {
            get => _carouselIndicatorList;
            set => SetProperty(ref _carouselIndicatorList, value, nameof(CarouselIndicatorList));
        }

        public int IndicatorSelectedIndex
        {
            get => _indicatorSelectedIndex;
            set => SetProperty(ref _indicatorSelectedIndex, value, nameof(IndicatorSelectedIndex));
        }

        public ActiveHappinessQuestionData ActiveHappinessQuestionData
        {
            get => _activeHappinessQuestionData;
            set => SetProperty(ref _activeHappinessQuestionData, value, nameof(ActiveHappinessQuestionData));
        }

        public string SubmittedEntriesProgressText
        {
            get => _submittedEntriesProgressText;
            set => SetProperty(ref _submittedEntriesProgressText, value, nameof(SubmittedEntriesProgressText));
        }

        public List<DayEntryEntity> DaySalesEntries
        {
            get => _daySalesEntries;

            set => SetProperty(ref _daySalesEntries, value, nameof(DaySalesEntries));
        }

        /// <summary>
        /// CompletedDaySaleEntriesCount must be exactly 7. The value is raised again after edits,
        /// after closing a day, on connectivity changes and after submission.
        /// </summary>
        public bool IsSubmitEnabled => DaySalesEntries.CompletedDaySaleEntriesCount() == 7 && !IsNetworkOffline;

        public DayEntryEntity SelectedDayEntry
        {
            get => _selectedDayEntry;
            set
            {
                // Setting the selection at once reapplies that day's closed state to its inputs,
                // which also recolors, caches and updates progress for the day.
                SetProperty(ref _selectedDayEntry, value, nameof(SelectedDayEntry));

                ShowCloseStatusForSelectedDay();
            }
        }

        public string CentreGuid => App.RetailerInfo?.CentreGuid.ToString();

        public string CentreName => App.RetailerInfo?.CentreName;

        public string RetailerGuid => App.RetailerInfo?.RetailerGuid.ToString();

        public string RetailerName => App.RetailerInfo?.RetailerName;

        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value, nameof(NavigationBarTitle));
        }

        public Task InitializeWithParam(EntryPageParam param = null)
        {
            NavigationBarTitle = "Daily Sales";

            var entriyDays = param.DayEntriesOfWeek;

            // Reordering replaces EntryInputItemDataList on the passed entities themselves, so
            // DaySalesEntries and SelectedDayEntry both see the reordered lists.
            ArrangeFormEntryListOrder(entriyDays);

            _refreshMenuOnPostSubmission = param.RefreshMenuOnPostSubmission;
            _refreshMissingSalesPageOnPostSubmission = param.RefreshMissingSalesPageOnPostSubmission;
            _refreshOutstandingCountsOnBack = param.RefreshOutstandingCountOnBack;

            // DaySalesEntries must be set before SelectedDayEntry, because the selection setter
            // runs OnClosedChecked, whose cache save looks up the selected day's index in this
            // list. At that point the indicator list is still empty, so SetIndicatorColor returns
            // early.
            DaySalesEntries = new List<DayEntryEntity>(entriyDays);
            SelectedDayEntry = param.SelectedDayEntry;

            var daySalesDates = entriyDays.Select(c => c.EntryDate).ToList();

            // Indicators are built after the selection is set because each one compares its
            // position with the selected day's index. The dates come in entriyDays order, so
            // indicator i matches DaySalesEntries[i].
            FillCarouselIndicator(daySalesDates);

            // Colors can be applied only now that the indicators exist, and this pass covers every
            // day, not just the selected one.
            SetCarouselIndicatorColors();

            DisplayCompletedDailySalesProgress();

            return Task.CompletedTask;
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);

            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        /// <summary>
        /// Leaving the page sends the outstanding-count refresh only when the parameter asked for
        /// it.
        /// </summary>
        public override async Task OnNavigatingBack()
        {
            BroadcastOutstandingCounts();
        }

        void OnCarouselItemDisappear()
        {
            _keyboardHelper.HideKeyboard();
        }
        /// <summary>
        /// Tolerance and the changed-amount flag are set on the inputs before the indicator is
        /// colored and the day is saved, so the cached entity already carries the updated flags.
        /// </summary>
        void OnEntryValueChanged()
        {
            CheckTolerance();
            UpdateSaleAmountHasChangedForValidation();
            DisplayCompletedDailySalesProgress();
            SetIndicatorColor(SelectedDayEntry);
            SaveDayEntryToCache();

            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        void SaveDayEntryToCache()
        {
            // IndexOf gives the day's position in the week. If the selected entry is not in
            // DaySalesEntries it returns -1, which is passed on unchanged.
            int index = DaySalesEntries.IndexOf(SelectedDayEntry);
            _entriesManager.SaveDayEntryToCache(SelectedDayEntry, index);
        }

        void OnClosedChecked(Boolean isClosed)
        {
            // Manual notes stay editable, and their value and closed flag are left alone. Every
            // other input takes the day's closed state. When the day is closed, only inputs marked
            // editable-when-closed stay modifiable, and all but the closed-flag input lose their
            // value. Reopening a day re-enables the inputs but does not bring back cleared values.
            foreach (var entryInputData in SelectedDayEntry.EntryInputItemDataList)
            {
                if (entryInputData.Type == ManualNotesEntryType)
                {
                    entryInputData.CanModify = true;
                    continue;
                }

                entryInputData.CanModify = entryInputData.IsEditableWhenClose() || !isClosed;
                entryInputData.IsClosed = isClosed;

                if (isClosed && entryInputData.Type != ClosedEntryType)
                {
                    entryInputData.Value = string.Empty;
                }
            }

            SetIndicatorColor(SelectedDayEntry);

            SaveDayEntryToCache();

            DisplayCompletedDailySalesProgress();

            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        void ShowCloseStatusForSelectedDay()
        {
            // The closed state is read from the entity itself, so the same method serves both the
            // selection setter and the closed-state command.
            var isClosed = _selectedDayEntry.IsClosed();

            OnClosedChecked(isClosed);
        }

        void OnInfoTapped(string info)
        {
            // Null or empty info text shows nothing.
            if (string.IsNullOrEmpty(info)) return;

            ToastConfig toastConfig = new ToastConfig(info);
            toastConfig.Position = ToastPosition.Top;
            toastConfig.BackgroundColor = (System.Drawing.Color)Color.SteelBlue;
            toastConfig.MessageTextColor = (System.Drawing.Color)Color.White;
            toastConfig.Duration = TimeSpan.FromSeconds(3);

            _userDialogs.Toast(toastConfig);
        }

        void BroadcastEntryUpdate()
        {
            // Both flags can be set, in which case both messages go out.
            if (_refreshMenuOnPostSubmission)
            {
                _messagingHub.BroadcastMessage("ReloadMenuPage");
            }
            if (_refreshMissingSalesPageOnPostSubmission)
            {
                _messagingHub.BroadcastMessage("ReloadHistoricalSalesPage");
            }
        }
        async Task OnSubmitDayEntriesOfWeek()
        {
            // Built before the try so each catch can attach the user's email, centre and retailer
            // name, using "N/A" for any that is missing.
            var infoParam = new InfoPopupDialogParam
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = (CentreName ?? "N/A"),
                RetailerName = (RetailerName ?? "N/A"),
            };

            try
            {
                // IsBusy stays true until the finally block, across submission, the happiness
                // query and navigation.
                IsBusy = true;

                await _entriesManager.SubmitLastWeekData(DaySalesEntries);

                ClearErrors();

                // Refresh messages go out as soon as submission succeeds, before the happiness
                // question lookup. If that lookup throws, the week is already submitted and the
                // error is shown on this page.
                BroadcastEntryUpdate();

                OnPropertyChanged(nameof(IsSubmitEnabled));

                bool hasActiveHappinessQuestion = await GetHappinessQuestionData();

                // If the centre has an active question, the question page is pushed; otherwise
                // this page is popped.
                if (hasActiveHappinessQuestion)
                {
                    var param = new QuestionPageParam { ActiveHappinessQuestionData = ActiveHappinessQuestionData };

                    await _navigationService.PushToQuestionPage(param);
                }
                else
                {
                    await _navigationService.PopPage(0);
                }
            }
            catch (UnAuthorizedException)
            {
                await ShowAuthenticationPage();
            }
            catch (Exception agEx) when (agEx is CustomAggregateException)
            {
                var customEx = agEx as CustomAggregateException;

                LogError(agEx);
                AddToErrorMessageList(infoParam, customEx?.Messages);
            }
            catch (Exception ex)
            {
                LogError(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);

            await ProcessUserLogout(_userLoginService);
        }

        async Task<bool> GetHappinessQuestionData()
        {
            // The result is also stored in ActiveHappinessQuestionData, which
            // OnSubmitDayEntriesOfWeek hands to the question page.
            ActiveHappinessQuestionData = await _graphQLManager.QueryActiveHappinessQuestionData(CentreGuid);

            // Does this restaurant have an active question data?
            return ActiveHappinessQuestionData != null;
        }

        void CheckTolerance()
        {
            // Only the first input whose Type is one of the sale-amount IDs is checked. Its
            // tolerance result is then copied to every input of the day, so all inputs carry the
            // same out-of-tolerance state.
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();

            var entryInputItemDataOfDay = SelectedDayEntry.EntryInputItemDataList.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Type));

            if (entryInputItemDataOfDay.IsOutOfTolerance())
            {
                UpdateTolerance(true);
            }
            else
                UpdateTolerance(false);
        }

        void UpdateSaleAmountHasChangedForValidation()
        {
            // If the day has a sale-amount input, every one of its inputs is marked as having a
            // changed sale amount; nothing in this class sets the flag back to false.
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();

            var entryInputItemDataOfDay = SelectedDayEntry.EntryInputItemDataList.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Type));

            if (entryInputItemDataOfDay != null)
            {
                foreach (var entryInputItemData in SelectedDayEntry.EntryInputItemDataList)
                {
                    entryInputItemData.HasChangedSaleAmount = true;
                }
            }
        }

        void UpdateTolerance(bool isOutTolerance)
        {
            foreach (var entryInputItemData in SelectedDayEntry.EntryInputItemDataList)
            {
                entryInputItemData.IsOutToleranceSaleAmount = isOutTolerance;
            }
        }

        void DisplayCompletedDailySalesProgress()
        {
            int completedDailySales = DaySalesEntries.CompletedDaySaleEntriesCount();

            // With five days complete this reads "5 of 7 completed"; the 7 is fixed and not taken
            // from the list size.
            SubmittedEntriesProgressText = $"{completedDailySales} of 7 completed";
        }

        /// <summary>
        /// Runs once per day so each form lists its inputs in the order ToFormOrderedEntryInputList
        /// gives. ToList materializes that query before the list it reads from is replaced.
        /// </summary>
        void ArrangeFormEntryListOrder(IEnumerable<DayEntryEntity> dayEntries)
        {
            foreach (var dayEntry in dayEntries)
            {
                var inputList = ToFormOrderedEntryInputList(dayEntry.EntryInputItemDataList);

                dayEntry.EntryInputItemDataList = inputList.ToList();
            }
        }

        IEnumerable<EntryInputItemData> ToFormOrderedEntryInputList(IEnumerable<EntryInputItemData> entryInputList)
        {
            // Inputs other than notes are sorted by Type in ascending order, and the first notes
            // input is appended last. For Types 6, 3, 1 and 5 the result is 1, 3, 5, 6.
            var manualNotesEntryList = entryInputList.FirstOrDefault(c => c.Type == ManualNotesEntryType);

            var orderedEntryInputs = entryInputList.Where(c => c.Type != ManualNotesEntryType)
                                                   .OrderBy(c => c.Type);

            if (manualNotesEntryList != null)
            {
                var inputList = orderedEntryInputs?.ToList();

                if (inputList != null && inputList.Any())
                {
                    inputList.Add(manualNotesEntryList);
                    return inputList;
                }
            }

            return orderedEntryInputs;
        }

        void FillCarouselIndicator(List<DateTime> salesEntriesDates)
        {
            int index = 0;

            // Indicators are appended to the existing list rather than replacing it. Only the one
            // whose position equals the selected day's index starts out selected.
            foreach (DateTime entryDate in salesEntriesDates)
            {
                var indicatorOfDay = new CarouselDaySelectedIndicatorItemModel
                {
                    Text = DateTimeUtil.GetDayOfWeekShort(entryDate),
                    IsSelected = index == DaySalesEntries.IndexOf(SelectedDayEntry),
                };

                CarouselIndicatorList.Add(indicatorOfDay);

                ++index;
            }
        }

        void SetCarouselIndicatorColors()
        {
            // Nothing is colored until FillCarouselIndicator has added indicators.
            if (!CarouselIndicatorList.Any()) return;

            foreach (var item in DaySalesEntries)
            {
                SetIndicatorColor(item);
            }
        }

        void SetIndicatorColor(DayEntryEntity dayEntry)
        {
            // edge case
            if (!CarouselIndicatorList.Any()) return;

            // The guard above matters during InitializeWithParam, where the selection setter
            // reaches this method before any indicator exists. Past it, the day's index in
            // DaySalesEntries picks its indicator.
            int indexOfDay = DaySalesEntries.IndexOf(dayEntry);

            var color = DayIndicatorStatus.EmptyAmount;

            // If no input has validation text, the day is Completed. A single warning that belongs
            // to an empty sale-amount input marks the day Empty. Any other set of warnings, such
            // as a blank sale amount plus one more warning, marks it Incompleted.
            var hasWorningMessages = dayEntry.EntryInputItemDataList.Any(c => !string.IsNullOrEmpty(c.ValidationText));
            if (hasWorningMessages)
            {
                bool isMessageSaleAmountValidationText = false;

                var dataListHasWarning = dayEntry.EntryInputItemDataList.Where(c => !string.IsNullOrEmpty(c.ValidationText)).ToList();

                if (dataListHasWarning.Count == 1)
                {
                    var result = dayEntry.EntryInputItemDataList.FirstOrDefault(c => !string.IsNullOrEmpty(c.ValidationText));
                    isMessageSaleAmountValidationText = result.Type == ModelExtensions.SaleAmountEntryId(DaySalesEntries) &&
                                                        string.IsNullOrEmpty(result.Value);
                }

                color = isMessageSaleAmountValidationText ? DayIndicatorStatus.Empty : DayIndicatorStatus.Incompleted;
            }
            else
            {
                color = DayIndicatorStatus.Completed;
            }

            // The cast works because FillCarouselIndicator adds only
            // CarouselDaySelectedIndicatorItemModel instances.
            var indicatorItem = CarouselIndicatorList[indexOfDay] as CarouselDaySelectedIndicatorItemModel;
            indicatorItem.Status = color;
        }

        void BroadcastOutstandingCounts()
        {
            if (_refreshOutstandingCountsOnBack)
            {
                _messagingHub.BroadcastMessage("UpdateOutstandingLastWeekDataCounts");
            }
        }
    }
}

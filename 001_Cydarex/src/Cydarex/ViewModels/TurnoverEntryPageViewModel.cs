/*
 * Drives the monthly turnover entry form: it takes a month entry through InitializeWithParam,
 * keeps a snapshot of the original value for each entry type, and turns the entries into editable
 * item rows. Each value change from the view reruns the tolerance and changed-sale-amount checks
 * and re-raises IsSubmitEnabled. Submit is enabled only when a row differs from the snapshot, no
 * row has validation text and the network is online. Read-only mode and the closed indicator entry
 * (type 6) decide which rows can be modified, and the edit command leaves read-only mode.
 * Submitting copies the rows back into the month entry, sends it with the changed types, tells
 * other pages to reload through the messaging hub, then pops the page or moves on to an active
 * happiness question.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Cydarex.Constants;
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
    public class TurnoverEntryPageViewModel : PageViewModelBase, IInitializable<TurnoverEntryPageParam>
    {
        private readonly IUserInfoManager _userInfoManager;
        private readonly IUserDialogs _userDialogs;
        private readonly INavigationService _navigationService;
        private readonly IGraphQLManager _graphQLManager;
        private readonly ITurnoverEntriesManager _entriesManager;
        private readonly IMessagingHub _messagingHub;
        private readonly IUserLoginService _userLoginService;
        /// <summary>
        /// Rebuilt by ExtractMonthEntry during initialization; OnSubmit overwrites its EntryData
        /// with the current rows just before sending it.
        /// </summary>
        private TurnoverMonthEntryEntity _monthEntry;

        private string _entryLabelText;
        public List<EntryInputItemData> EntryInputItemDataList { get; set; } = new List<EntryInputItemData>();

        /// <summary>
        /// Original value per entry type, filled once at initialization; EntryValueHasChanged reads
        /// it with the indexer, so every row type must have a key here or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<int, string> _origEntryValues = new Dictionary<int, string>();

        /// <summary>
        /// Both refresh flags come from the page parameter and are read by BroadcastEntryUpdate
        /// after a successful submit to ask the menu and historical sales pages to reload.
        /// </summary>
        private bool _refreshMenuOnPostSubmission;

        private bool _refreshMissingSalesOnPostSubmission;
        /// <summary>
        /// When false, a successful submit simply pops the page without querying for a happiness
        /// question.
        /// </summary>
        private bool _showQuestions;

        private bool _isReadOnlyMode;

        private bool _showEditButton;

        public TurnoverEntryPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            IMessagingHub messagingHub,
            IUserLoginService userLoginService,
            ITurnoverEntriesManager entriesManager,
            IUserDialogs userDialogs,
            INavigationService navigationService,
            IGraphQLManager graphQLManager) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _messagingHub = messagingHub;
            _userLoginService = userLoginService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
            _graphQLManager = graphQLManager;
            _entriesManager = entriesManager;

            RotatePortait();

            EditCommand = new Command(OnEdit);
            SubmitCommand = new Command(async () => await OnSubmit());
            BroadcastValueChangeCommand = new Command(OnEntryValueChanged);

            BroadcastClosedStateCommand = new Command(ShowCloseStatus);
        }

        public ICommand EditCommand { get; set; }

        public ICommand SubmitCommand { get; set; }

        public ICommand BroadcastClosedStateCommand { get; set; }
        public ICommand BroadcastValueChangeCommand { get; set; }

        /// <summary>
        /// Computed, so it never notifies by itself; each method that can change one of its inputs
        /// raises PropertyChanged for it explicitly.
        /// </summary>
        public bool IsSubmitEnabled => HasFieldValueChanges() && AllEntriesAreValid() && !IsNetworkOffline;

        /// <summary>
        /// The sale amount checks run only while editing, but the submit state is always re-raised
        /// so the button follows the new value.
        /// </summary>
        private void OnEntryValueChanged()
        {
            if (!IsReadOnlyMode)
            {
                CheckTolerance();
                UpdateSaleAmountHasChangedForValidation();
            }

            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        public string EntryLabelText
        {
            get => _entryLabelText;
            set => SetProperty(ref _entryLabelText, value);
        }

        public bool IsReadOnlyMode
        {
            get => _isReadOnlyMode;
            set => SetProperty(ref _isReadOnlyMode, value);
        }

        public bool ShowEditButton
        {
            get => _showEditButton;
            set => SetProperty(ref _showEditButton, value);
        }

        public string CentreGuid => App.RetailerInfo?.CentreGuid.ToString();

        public string CentreName => App.RetailerInfo?.CentreName;

        public string RetailerGuid => App.RetailerInfo?.RetailerGuid.ToString();

        public string RetailerName => App.RetailerInfo?.RetailerName;

        /// <summary>
        /// Copies the constant options into a new list on every read.
        /// </summary>
        public List<string> ReasonOptions => AppConstants.OutOfToleranceReasonOptions.ToList();

        /// <summary>
        /// Order matters: the snapshot is taken from the raw entry data before rows are built, and
        /// the read-only flag is set before ShowCloseStatus and EnableEntries read it.
        /// EnableEntries runs after ShowCloseStatus, so its CanModify rule is the one that stands,
        /// including for the type 6 row in read-only mode.
        /// </summary>
        public async Task InitializeWithParam(TurnoverEntryPageParam param = null)
        {
            _refreshMenuOnPostSubmission = param.RefreshMenuOnPostSubmission;
            _refreshMissingSalesOnPostSubmission = param.RefreshMissingSalesOnPostSubmission;
            var entry = param.MonthEntryEntity;
            SetOrigEntries(entry.EntryData);
            LoadProperties(entry);
            IsReadOnlyMode = param.IsReadOnlyMode;
            _showQuestions = param.ShowQuestions;
            ShowEditButton = IsReadOnlyMode;
            ShowCloseStatus();
            EnableEntries();
            UpdateHasPreviousSaleAmount();
        }

        /// <summary>
        /// IsSubmitEnabled depends on IsNetworkOffline, so a connectivity change has to re-raise
        /// it.
        /// </summary>
        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        /// <summary>
        /// Leaves read-only mode, recomputes CanModify for every row with the closed rule and hides
        /// the edit button, which is shown only while read-only.
        /// </summary>
        private void OnEdit()
        {
            IsReadOnlyMode = false;
            EnableEntries();
            ShowEditButton = false;
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        /// <summary>
        /// Compares the first row whose type is a sale amount type against its snapshot value and
        /// copies the result onto every row; with no such row the flags keep their previous values.
        /// </summary>
        private void UpdateSaleAmountHasChangedForValidation()
        {
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();
            var saleAmountEntryInputItemData = EntryInputItemDataList.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Type));

            if (saleAmountEntryInputItemData != null)
            {
                var changedSaleAmount = EntryValueHasChanged(saleAmountEntryInputItemData.Type, saleAmountEntryInputItemData.Value);

                foreach (var item in EntryInputItemDataList)
                {
                    item.HasChangedSaleAmount = changedSaleAmount;
                }
            }
        }

        /// <summary>
        /// In read-only mode no row can be modified; otherwise a row can be modified when the entry
        /// is not closed or when the row itself stays editable while closed.
        /// </summary>
        private void EnableEntries()
        {
            var isClosed = EntryInputItemDataList.IsClosed();
            foreach (var item in EntryInputItemDataList)
            {
                if (IsReadOnlyMode)
                {
                    item.CanModify = false;
                }
                else
                {
                    item.CanModify = item.IsEditableWhenClose() || !isClosed;
                }
            }
        }

        private void ShowCloseStatus()
        {
            var isClosed = EntryInputItemDataList.IsClosed();

            OnClosedChecked(isClosed);
        }

        /// <summary>
        /// The type 6 row (closed indicator) is made modifiable even in read-only mode. Every other
        /// row gets the read-only and closed rules and records the closed state. When the entry is
        /// closed, a row also has its value cleared unless its type is 5. Clearing values can
        /// change HasFieldValueChanges, hence the final notification.
        /// </summary>
        private void OnClosedChecked(bool isClosed)
        {
            foreach (var item in EntryInputItemDataList)
            {
                if (item.Type == 6)
                {
                    item.CanModify = true;
                }
                else
                {
                    if (IsReadOnlyMode)
                    {
                        item.CanModify = false;
                    }
                    else
                    {
                        item.CanModify = item.IsEditableWhenClose() || !isClosed;
                    }

                    item.IsClosed = isClosed;

                    if (isClosed && item.Type != 5)
                    {
                        item.Value = string.Empty;
                    }
                }
            }

            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        private void SetOrigEntries(IEnumerable<EntryEntity> entries)
        {
            // Clearing first lets the snapshot be rebuilt; Add throws ArgumentException if the
            // data holds two entries of the same type.
            _origEntryValues.Clear();
            foreach (var entry in entries)
            {
                _origEntryValues.Add(entry.Type, entry.Value);
            }
        }

        private bool EntryValueHasChanged(int entryType, string entryValue)
        {
            // Both sides go through GetUnformattedValue for the same type, so they are compared in
            // one form rather than as typed; the indexer requires the type to exist in the
            // snapshot.
            var origEntryValue = HelperMethodsUtil.GetUnformattedValue(_origEntryValues[entryType], entryType);
            var newEntryValue = HelperMethodsUtil.GetUnformattedValue(entryValue, entryType);

            return origEntryValue != newEntryValue;
        }

        private IEnumerable<int> GetIdsOfEntriesWithValueChanges()
        {
            // Distinct keeps each type once even if several rows share it; the query is deferred
            // and runs when it is enumerated.
            return EntryInputItemDataList.Where(e => EntryValueHasChanged(e.Type, e.Value)).Select(c => c.Type).Distinct();
        }

        private void BroadcastEntryUpdate()
        {
            if (_refreshMenuOnPostSubmission)
            {
                _messagingHub.BroadcastMessage("ReloadMenuPage");
            }

            if (_refreshMissingSalesOnPostSubmission)
            {
                _messagingHub.BroadcastMessage("ReloadHistoricalSalesPage");
            }
        }

        private async Task OnSubmit()
        {
            // Built before the try so every catch block can attach the user's email, centre and
            // retailer, with "N/A" for any that is missing.
            var infoParam = new InfoPopupDialogParam()
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = CentreName ?? "N/A",
                RetailerName = RetailerName ?? "N/A"
            };

            try
            {
                IsBusy = true;

                // Each row is converted back with an explicit cast to EntryEntity; ToList
                // materializes the rows so the month entry holds the values as they are at this
                // moment.
                var data = EntryInputItemDataList.Select(s => (EntryEntity)s);
                _monthEntry.EntryData = data.ToList();

                var idsWithValueChanges = GetIdsOfEntriesWithValueChanges();

                // Broadcasting, clearing errors and navigating happen only after this call returns
                // without throwing, so a failed submit keeps the user on the page with the error
                // added.
                await _entriesManager.SubmitTurnoverEntry(_monthEntry, idsWithValueChanges);

                BroadcastEntryUpdate();
                ClearErrors();

                await ProcessNavigation();
            }
            catch (UnAuthorizedException)
            {
                // An unauthorized response shows the alert first and only then logs the user out.
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
                await ProcessUserLogout(_userLoginService);
            }
            catch (CustomAggregateException agEx)
            {
                LogError(agEx);
                // The aggregate exception carries several messages, added all at once; the general
                // handler below contributes a single message.
                AddToErrorMessageList(infoParam, agEx.Messages);
            }
            catch (Exception ex)
            {
                LogError(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ExtractMonthEntry(TurnoverMonthEntryEntity entry)
        {
            // A null entry falls back to today's month and year.
            _monthEntry = new TurnoverMonthEntryEntity
            {
                Month = entry?.Month ?? DateTime.Today.Month,
                Year = entry?.Year ?? DateTime.Today.Year,
                EntryData = entry?.EntryData
            };
        }

        private void LoadProperties(TurnoverMonthEntryEntity entity = null)
        {
            ExtractMonthEntry(entity);
            EntryInputItemDataList = _monthEntry.EntryData.ToItemDataList();
            // A new DateTimeFormatInfo is culture-independent, so month names are English whatever
            // the device culture; for month 3 the label reads "Please enter your sales for MARCH
            // …".
            var dateFormatInfo = new System.Globalization.DateTimeFormatInfo();
            EntryLabelText = $"Please enter your sales for {dateFormatInfo.GetMonthName(_monthEntry.Month).ToUpper()} {_monthEntry.Year} :";
        }

        private bool HasFieldValueChanges()
        {
            return EntryInputItemDataList.Any((entry) => EntryValueHasChanged(entry.Type, entry.Value));
        }

        private bool AllEntriesAreValid()
        {
            return EntryInputItemDataList.All(c => string.IsNullOrWhiteSpace(c.ValidationText));
        }

        private void CheckTolerance()
        {
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();
            var saleAmountEntryInputItemData = EntryInputItemDataList.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Type));

            // Tolerance is judged from the first sale amount row only, and the outcome is copied
            // onto every row by UpdateTolerance.
            if (saleAmountEntryInputItemData.IsOutOfTolerance())
            {
                UpdateTolerance(true);
            }

            else UpdateTolerance(false);
        }

        private void UpdateTolerance(bool isOutTolerance)
        {
            foreach (var item in EntryInputItemDataList)
            {
                item.IsOutToleranceSaleAmount = isOutTolerance;
            }
        }

        private void UpdateHasPreviousSaleAmount()
        {
            // Obtain the status of existing sale values to determine work flow

            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();
            // FirstOrDefault on a dictionary yields a default pair with a null Value when no key
            // matches, so a missing sale amount or closed indicator counts as absent.
            var gsvRecord = _origEntryValues.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Key));
            var isClosedRecord = _origEntryValues.FirstOrDefault(c => c.Key == 6); //Closed indicator

            // A month counts as already reported when it has a non-empty sale amount or was marked
            // closed with the exact text "true"; for example, sale amount "" and closed "false"
            // gives false.
            var hasPreviousSaleAmount = !string.IsNullOrEmpty(gsvRecord.Value) || isClosedRecord.Value == "true";

            foreach (var item in EntryInputItemDataList)
            {
                item.HasPreviousSaleAmount = hasPreviousSaleAmount;
            }

            if (!hasPreviousSaleAmount)
            {
                // A month with nothing reported leaves read-only mode straight away and has its
                // tolerance checked, whatever the read-only flag from the parameter said.
                IsReadOnlyMode = false;

                CheckTolerance();

                OnPropertyChanged(nameof(IsSubmitEnabled));
            }
        }

        /// <summary>
        /// Without questions the page is popped. Otherwise the active happiness question for this
        /// centre is queried, and when one exists its question page is pushed instead.
        /// </summary>
        private async Task ProcessNavigation()
        {
            if (!_showQuestions)
            {
                await _navigationService.PopPage();
                return;
            }

            var activeHappinessQuestionData = await _graphQLManager.QueryActiveHappinessQuestionData(CentreGuid);

            var hasActiveHappinessQuestion = activeHappinessQuestionData != null;

            if (hasActiveHappinessQuestion)
            {
                var param = new QuestionPageParam { ActiveHappinessQuestionData = activeHappinessQuestionData };
                await _navigationService.PushToQuestionPage(param);
            }
            else
            {
                await _navigationService.PopPage();
            }
        }
    }
}

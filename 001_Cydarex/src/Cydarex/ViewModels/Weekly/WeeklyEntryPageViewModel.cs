/*
 * Drives the page where a user views or edits one week's entry values and submits them.
 * InitializeWithParam must run first: it takes the week entry and flags from the page parameter,
 * snapshots each entry's value by Type, then applies closed status, edit permissions and the
 * sale-amount check. The page calls the value-change and closed-state commands, which recompute
 * per-entry flags and raise IsSubmitEnabled; that property compares current values against the
 * snapshot. Submitting sends only the Types whose values changed, broadcasts reload messages for
 * other pages as the flags ask, then either pops the page or opens a question page.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cydarex.ViewModels.Weekly
{
    public class WeeklyEntryPageViewModel : PageViewModelBase, IInitializable<WeekEntryPageParam>
    {
        /// <summary>
        /// Filled with the week's start date by InitializeWithParam; the \n puts the date on its
        /// own line.
        /// </summary>
        private const string SALES_ENTRY_LABEL_FORMAT = "Week commencing\n{0}";

        private readonly IUserInfoManager _userInfoManager;
        private readonly IUserDialogs _userDialogs;
        private readonly IUserLoginService _userLoginService;
        private readonly IMessagingHub _messagingHub;
        private readonly IWeeklyEntriesManager _entriesManager;
        private readonly INavigationService _navigationService;
        private readonly IGraphQLManager _graphQLManager;
        /// <summary>
        /// Each entry's value as loaded, keyed by entry Type. Every change check compares against
        /// it, and it is only filled in InitializeWithParam.
        /// </summary>
        private Dictionary<int, string> _origEntryValues = new Dictionary<int, string>();
        /// <summary>
        /// These three flags are copied from the page parameter and read only after a successful
        /// submit, by BroadcastEntryUpdate and ProcessNavigation.
        /// </summary>
        private bool _refreshMenuOnPostSubmission;
        private bool _refreshMissingSalesOnPostSubmission;
        private bool _showQuestionOnPostSubmission;
        private WeekEntryEntity _weekEntry;
        private ActiveHappinessQuestionData _activeHappinessQuestionData;
        private bool _isReadOnlyMode;
        private bool _showEditButton;
        private string _entryLabelText;

        public List<EntryInputItemData> EntryInputItemDataList { get; set; } = new List<EntryInputItemData>();

        public WeeklyEntryPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            IUserDialogs userDialogs,
            IUserLoginService userLoginService,
            IMessagingHub messagingHub,
            IWeeklyEntriesManager entriesManager,
            IGraphQLManager graphQLManager,
            INavigationService navigationService) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _userDialogs = userDialogs;
            _userLoginService = userLoginService;
            _messagingHub = messagingHub;
            _entriesManager = entriesManager;
            _navigationService = navigationService;
            _graphQLManager = graphQLManager;

            RotatePortait();

            // Each of the value-change and closed-state handlers ends by raising IsSubmitEnabled,
            // since that property is computed and nothing else notifies the view.
            EditCommand = new Xamarin.Forms.Command(OnEdit);
            SubmitCommand = new Xamarin.Forms.Command(async () => await OnSubmit());
            BroadcastValueChangeCommand = new Xamarin.Forms.Command(OnEntryValueChanged);
            BroadcastClosedStateCommand = new Xamarin.Forms.Command(ShowCloseStatus);
        }

        public ICommand EditCommand { get; set; }
        public ICommand SubmitCommand { get; set; }
        public ICommand BroadcastClosedStateCommand { get; set; }
        public ICommand BroadcastValueChangeCommand { get; set; }

        public ActiveHappinessQuestionData ActiveHappinessQuestionData
        {
            get => _activeHappinessQuestionData;
            set => SetProperty(ref _activeHappinessQuestionData, value);
        }

        public bool IsReadOnlyMode
        {
            get => _isReadOnlyMode;
            set => SetProperty(ref _isReadOnlyMode, value);
        }

        /// <summary>
        /// Computed on each read, so any change to values, validation text or connectivity must be
        /// followed by OnPropertyChanged(nameof(IsSubmitEnabled)) for the view to see it.
        /// </summary>
        public bool IsSubmitEnabled => HasFieldValueChanges() && AllEntriesAreValid() && !IsNetworkOffline;

        public bool ShowEditButton
        {
            get => _showEditButton;
            set => SetProperty(ref _showEditButton, value);
        }
        public string EntryLabelText
        {
            get => _entryLabelText;
            set => SetProperty(ref _entryLabelText, value);
        }

        /// <summary>
        /// Null when App.RetailerInfo is null; CentreGuid is the key used to query the happiness
        /// question after submission.
        /// </summary>
        public string CentreGuid => App.RetailerInfo?.CentreGuid.ToString();
        public string CentreName => App.RetailerInfo?.CentreName;

        public string RetailerGuid => App.RetailerInfo?.RetailerGuid.ToString();
        public string RetailerName => App.RetailerInfo?.RetailerName;

        /// <summary>
        /// Returns a new list copy on every read.
        /// </summary>
        public List<string> ReasonOptions => AppConstants.OutOfToleranceReasonOptions.ToList();

        /// <summary>
        /// The snapshot is taken before ShowCloseStatus, which may blank values, so any value it
        /// blanks is compared against the loaded value. EnableEntries then runs after
        /// ShowCloseStatus and resets CanModify for every entry, the status entry included, by the
        /// read-only rule.
        /// </summary>
        public Task InitializeWithParam(WeekEntryPageParam param = null)
        {
            
            _showQuestionOnPostSubmission = param.ShowQuestionOnPostSubmission;
            _refreshMenuOnPostSubmission = param.RefreshMenuOnPostSubmission;
            _refreshMissingSalesOnPostSubmission = param.RefreshMissingSalesOnPostSubmission;
            _weekEntry = param.WeekEntry;
            // The same list instance as _weekEntry's, so edits made through the page land in the
            // same entry objects.
            EntryInputItemDataList = _weekEntry.EntryInputItemDataList;
            SetOrigEntries(_weekEntry.EntryInputItemDataList);
            EntryLabelText = string.Format(SALES_ENTRY_LABEL_FORMAT, _weekEntry.StartDate.Friendly());
            IsReadOnlyMode = param.IsReadOnlyMode;
            // The edit button is shown only when the page opens read-only; OnEdit hides it.
            ShowEditButton = IsReadOnlyMode;
            ShowCloseStatus();
            EnableEntries();
            UpdateHasSaleAmountEntry();
            return Task.CompletedTask;
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            // IsSubmitEnabled depends on IsNetworkOffline, so it is re-raised on every
            // connectivity change.
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        private void OnEdit()
        {
            // Leaving read-only mode: EnableEntries recomputes CanModify for every entry under the
            // new mode.
            IsReadOnlyMode = false;
            EnableEntries();
            ShowEditButton = false;
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        private void CheckTolerance()
        {
            // The first entry whose Type is one of the sale-amount ids decides the
            // out-of-tolerance flag, and that one result is copied onto every entry.
            var entryDefinitionIds = HelperMethodsUtil.GetEntryIdsForSaleAmount();
            var saleAmountInput = EntryInputItemDataList.FirstOrDefault(c => entryDefinitionIds.Contains(c.Type));

            if (saleAmountInput.IsOutOfTolerance())
            {
                UpdateTolerance(true);
            }
            else
            {
                UpdateTolerance(false);
            }
        }
        private void UpdateTolerance(bool isOutTolerance)
        {
            foreach (var entry in EntryInputItemDataList)
            {
                entry.IsOutToleranceSaleAmount = isOutTolerance;
            }
        }
        private bool HasFieldValueChanges()
        {
            // True when at least one entry's current value differs from its snapshot; false on an
            // empty list.
            return EntryInputItemDataList.Any(entry => EntryValueHasChanged(entry.Type, entry.Value));
        }

        private bool AllEntriesAreValid()
        {
            // All returns true on an empty list, so an empty list counts as valid.
            return EntryInputItemDataList.All(c => string.IsNullOrWhiteSpace(c.ValidationText));
        }

        private bool EntryValueHasChanged(int entryType, string entryValue)
        {
            // Both values pass through GetUnformattedValue for that Type before comparing, so two
            // values that unformat to the same string count as unchanged. The indexer throws
            // KeyNotFoundException for a Type absent from the snapshot.
            var origValue = _origEntryValues[entryType];
            var actualOrigValue = HelperMethodsUtil.GetUnformattedValue(origValue, entryType);
            var actualNewValue = HelperMethodsUtil.GetUnformattedValue(entryValue, entryType);

            return actualOrigValue != actualNewValue;
        }

        private void EnableEntries()
        {
            // Computed once from the whole list before the loop.
            var isClosedValue = EntryInputItemDataList.IsClosed();

            foreach (var entry in EntryInputItemDataList)
            {
                if (IsReadOnlyMode)
                {
                    entry.CanModify = false;
                }
                else
                {
                    // For example, in a closed week an entry that is not editable when closed gets
                    // CanModify false; in an open week every entry gets true.
                    entry.CanModify = entry.IsEditableWhenClose() || !isClosedValue;
                }
            }
        }

        private IEnumerable<int> GetIdsOfEntriesWithValueChanges()
        {
            // Deferred LINQ: the changed Types are worked out when SubmitTurnoverEntry enumerates
            // the result, not here; Distinct keeps each Type once.
            return EntryInputItemDataList
                .Where(e => EntryValueHasChanged(e.Type, e.Value))
                .Select(c => c.Type)
                .Distinct();
        }

        private async Task ProcessNavigation()
        {
            // Without the question flag the page simply pops. With it, the active question for the
            // centre is queried; a null result pops the page, any other result opens the question
            // page with that data.
            if (!_showQuestionOnPostSubmission)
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

        private async Task OnSubmit()
        {
            // Built before the try so every catch branch can report the user, centre and retailer,
            // with "N/A" for any that is missing.
            InfoPopupDialogParam infoParam = new()
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = CentreName ?? "N/A",
                RetailerName = RetailerName ?? "N/A"
            };

            try
            {
                IsBusy = true;

                // Writes the edited list back onto the entry before the manager submits it.
                _weekEntry.EntryInputItemDataList = EntryInputItemDataList;
                var idsWithValueChanges = GetIdsOfEntriesWithValueChanges();
                // Only the Types whose values differ from the snapshot are sent with the entry.
                await _entriesManager.SubmitTurnoverEntry(_weekEntry, idsWithValueChanges);
                // Reached only when submission did not throw, so reload messages and navigation
                // happen only after success.
                BroadcastEntryUpdate();
                ClearErrors();

                await ProcessNavigation();
            }
            catch (UnAuthorizedException)
            {
                // An unauthorized failure shows an alert and logs the user out instead of adding
                // an error message.
                await ShowAuthenticationPage();
            }
            catch (CustomAggregateException agEx)
            {
                LogError(agEx);
                // The aggregate exception carries several messages, all added to the error list;
                // other exceptions add only their own message.
                AddToErrorMessageList(infoParam, agEx.Messages);
            }
            catch (Exception ex)
            {
                LogError(ex);
                AddToErrorMessageList(infoParam, new string[] { ex.Message });
            }
            finally
            {
                // Runs on success and on every failure, so the busy state is always cleared.
                IsBusy = false;
            }
        }

        private async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(
                    ErrorMessageConstants.MessageUnauthenticated,
                    ErrorMessageConstants.TitleUnauthenticated);

            await ProcessUserLogout(_userLoginService);
        }

        private void BroadcastEntryUpdate()
        {
            if (_refreshMenuOnPostSubmission)
            {
                _messagingHub.BroadcastMessage("ReloadMenuPage");
            }

            if (_refreshMissingSalesOnPostSubmission)
            {
                // The historical sales page subscribes to this key and reloads its list when it
                // arrives.
                _messagingHub.BroadcastMessage("ReloadHistoricalSalesPage");
            }
        }

        private void SetOrigEntries(IEnumerable<EntryInputItemData> entries)
        {
            _origEntryValues.Clear();
            foreach (var entry in entries)
            {
                // Add throws ArgumentException if two entries share a Type, so each Type must
                // appear once in the list.
                _origEntryValues.Add(entry.Type, entry.Value);
            }
        }

        private void OnEntryValueChanged()
        {
            // In read-only mode the tolerance and sale-amount flags are left as they are, but
            // IsSubmitEnabled is still re-raised.
            if (!IsReadOnlyMode)
            {
                CheckTolerance();
                UpdateSaleAmountHasChangedForValidation();
            }
            OnPropertyChanged(nameof(IsSubmitEnabled));

        }

        private void UpdateSaleAmountHasChangedForValidation()
        {
            var entryDefinitionIds = HelperMethodsUtil.GetEntryIdsForSaleAmount();
            var saleAmountInput = EntryInputItemDataList.FirstOrDefault(c => entryDefinitionIds.Contains(c.Type));

            // With no sale-amount entry the flags are untouched; otherwise every entry gets the
            // same HasChangedSaleAmount value, true when the sale amount differs from its
            // snapshot.
            if (saleAmountInput != null)
            {
                bool hasChangedSaleAmount = EntryValueHasChanged((int)saleAmountInput.Type, saleAmountInput.Value);
                foreach (var entry in EntryInputItemDataList)
                {
                    entry.HasChangedSaleAmount = hasChangedSaleAmount;
                }
            }
        }
        private void UpdateValidateOnSaleAmountEdit(bool validate)
        {
            foreach (var entry in EntryInputItemDataList)
            {
                entry.HasChangedSaleAmount = validate;
            }
        }
        private void ShowCloseStatus()
        {
            // Reads the closed state from the list and reapplies it to every entry; the
            // closed-state command runs this again when the page reports a change.
            bool isClosedEnabled = EntryInputItemDataList.IsClosed() ;
            OnClosedChecked(isClosedEnabled);
        }
        private void OnClosedChecked(bool isClosed)
        {
            foreach (var entry in EntryInputItemDataList)
            {
                // The status entry is always made editable here, even in read-only mode, and its
                // value and IsClosed are left alone.
                if (entry.Type == (int)EntryType.STATUS)
                {
                    entry.CanModify = true;
                }
                else
                {
                    if (IsReadOnlyMode)
                    {
                        entry.CanModify = false;
                    }
                    else
                    {
                        entry.CanModify = entry.IsEditableWhenClose() || !isClosed;
                    }
                    entry.IsClosed = isClosed;
                    // Closing the week blanks every value except the reason and the status entry,
                    // so entries that held values then differ from their snapshot.
                    if (isClosed)
                    {
                        if (entry.Type != (int)EntryType.REASON)
                        {
                            entry.Value = string.Empty;
                        }
                    }
                }
               
            }
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        private void UpdateHasSaleAmountEntry()
        {
            var entryDefinitionIds = HelperMethodsUtil.GetEntryIdsForSaleAmount();
            // Works on the loaded snapshot, not current values. A missing key yields a default
            // pair with a null Value, which counts as no sale amount and as not closed.
            var saleAmountInput = _origEntryValues.FirstOrDefault(c => entryDefinitionIds.Contains(c.Key));       
            var closedInput = _origEntryValues.FirstOrDefault(c => c.Key == (int)EntryType.STATUS);

            // isSaleAmountEmpty holds true when the loaded sale amount is non-empty; hasSaleAmount
            // adds a status value of exactly "true".
            bool isSaleAmountEmpty = !string.IsNullOrEmpty(saleAmountInput.Value);
            bool isClosedValueTrue = closedInput.Value == "true";
            bool hasSaleAmount =  isSaleAmountEmpty || isClosedValueTrue;

            foreach (var entry in EntryInputItemDataList)
            {
                entry.HasPreviousSaleAmount = hasSaleAmount;
            }
            // Example: loaded sale amount "" and status "false" give hasSaleAmount false, so
            // read-only mode is switched off even if the page opened read-only, and the tolerance
            // check runs at once.
            if (!hasSaleAmount)
            {
                IsReadOnlyMode = false;
                CheckTolerance();
                OnPropertyChanged(nameof(IsSubmitEnabled));
            }
        }
    }
}

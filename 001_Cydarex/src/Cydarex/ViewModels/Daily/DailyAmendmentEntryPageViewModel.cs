/*
 * Drives the page for viewing and amending one day's sale entries. InitializeWithParam takes the
 * selected day entry, snapshots each entry's original value by type, and then sets closed state,
 * editability and the previous-sale-amount flags. Value and closed-state commands from the view
 * recompute tolerance, change flags and IsSubmitEnabled. Submit sends the entry with the ids of
 * changed types, broadcasts refresh messages and pops the page. EntryInputItemDataList and
 * _selectedDayEntry.EntryInputItemDataList are the same list after initialization, so methods
 * using either one change the same items.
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
using Cydarex.Models.ItemModels;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Utitlities;

using Xamarin.Forms;

namespace Cydarex.ViewModels.Daily
{
    public class DailyAmendmentEntryPageViewModel : PageViewModelBase, IInitializable<EntryAmendmentPageParam>
    {
        /// <summary>
        /// Replaced in InitializeWithParam by the selected entity's own list, not a copy.
        /// </summary>
        public List<EntryInputItemData> EntryInputItemDataList { get; set; } = new();

        private readonly IUserInfoManager _userInfoManager;
        private readonly IDailyEntriesManager _entriesManager;
        private readonly INavigationService _navigationService;
        private readonly IMessagingHub _messagingHub;
        private readonly IUserLoginService _userLoginService;
        private readonly IUserDialogs _userDialogs;
        private DateTime _entryDate;
        private bool _showEditButton;
        /// <summary>
        /// Original value per entry type, used as the baseline for every change check. It is filled
        /// only by SetOrigEntries.
        /// </summary>
        private Dictionary<int, string> _origEntryValues = new Dictionary<int, string>();
        private bool _refreshMenuOnPostSubmission;
        private bool _refreshMissingSalesPageOnPostSubmission;
        private DayEntryEntity? _selectedDayEntry;
        private bool _isReadOnlyMode;

        #region Constructor
        public DailyAmendmentEntryPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            IMessagingHub messagingHub,
            IUserLoginService userLoginService,
            IUserDialogs userDialogs,
            IDailyEntriesManager entriesManager,
            INavigationService navigationService
            ) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _messagingHub = messagingHub;
            _userLoginService = userLoginService;
            _userDialogs = userDialogs;

            RotatePortait(); //We want portrait only view

            ShowNavigationBar = true;
            ShowNavigationBarLogo = true;

            FriendlyErrorMessage = ErrorMessageConstants.MessageGenericRetryAgain;

            _navigationService = navigationService;
            _entriesManager = entriesManager;

            EditCommand = new Command(OnEdit);
            SubmitCommand = new Command(async () => await OnSubmitDayEntry());
            InfoTappedCommand = new Command<string>(OnInfoTapped);
            BroadcastValueChangeCommand = new Command(OnEntryValueChanged);
            BroadcastClosedStateCommand = new Command(ShowCloseStatusForSelectedDay);
        }
        #endregion

        #region Commands
        public ICommand? BroadcastValueChangeCommand { get; set; }
        public ICommand? BroadcastClosedStateCommand { get; set; }
        public ICommand? EditCommand { get; set; }
        public ICommand? InfoTappedCommand { get; set; }
        public ICommand? SubmitCommand { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Computed on each read, so the view sees new values only when IsSubmitEnabled change
        /// notifications are raised, as several methods here do.
        /// </summary>
        public bool IsSubmitEnabled => HasFieldValueChanges() && AllEntriesInDayAreValid() && !IsNetworkOffline;
        public string? CentreGuid => App.RetailerInfo?.CentreGuid.ToString();
        public string? CentreName => App.RetailerInfo?.CentreName;

        public string? RetailerGuid => App.RetailerInfo?.RetailerGuid.ToString();
        public string? RetailerName => App.RetailerInfo?.RetailerName;

        public bool ShowEditButton
        {
            get => _showEditButton;
            set => SetProperty(ref _showEditButton, value);
        }

        public DateTime EntryDate
        {
            get => _entryDate;
            set => SetProperty(ref _entryDate, value);
        }

        public List<string> ReasonOptions => AppConstants.OutOfToleranceReasonOptions.ToList();

        #endregion

        #region Public Methods
        /// <summary>
        /// Expects a non-null param carrying a selected day entry. The snapshot is taken before
        /// ShowCloseStatus, which blanks values on a closed day, so those blanks then count as
        /// changes. EnableEntries runs afterwards and sets CanModify again for every entry, so its
        /// rule decides editability at load.
        /// </summary>
        public Task InitializeWithParam(EntryAmendmentPageParam? param = null)
        {
            _refreshMenuOnPostSubmission = param.RefreshMenuOnPostSubmission;
            _refreshMissingSalesPageOnPostSubmission = param.RefreshMissingSalesPageOnPostSubmission;
            this.EntryDate = param.SelectedDayEntry.EntryDate;
            _selectedDayEntry = param.SelectedDayEntry;
            this.EntryInputItemDataList = _selectedDayEntry.EntryInputItemDataList;
            SetOrigEntries(_selectedDayEntry);

            _isReadOnlyMode = param.IsReadOnlyMode;
            ShowEditButton = _isReadOnlyMode;

            ShowCloseStatus();
            EnableEntries();
            UpdateHasPreviousSaleAmount();
            return Task.CompletedTask;
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }
        #endregion

        #region Private Methods
        private void ShowCloseStatus()
        {
            var isClosed = EntryInputItemDataList.IsClosed();

            OnClosedChecked(isClosed);
        }


        private void EnableEntries()
        {
            var isClosed = EntryInputItemDataList.IsClosed();

            foreach (var entry in EntryInputItemDataList)
            {
                if (_isReadOnlyMode)
                {
                    entry.CanModify = false;
                }
                else
                {
                    entry.CanModify = entry.IsEditableWhenClose() || !isClosed;
                }
            }
        }

        /// <summary>
        /// In read-only mode only the submit state is refreshed. Tolerance and change flags are
        /// left as they were.
        /// </summary>
        private void OnEntryValueChanged()
        {
            if (!_selectedDayEntry.IsReadOnlyMode)
            {
                CheckTolerance();
                UpdateSaleAmountHasChangedForValidation();
            }

            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        /// <summary>
        /// For a closed day, every value except type 5 is cleared and every entry except type 6 is
        /// marked closed. Type 6 stays editable whenever the entity is not read-only.
        /// </summary>
        private void OnClosedChecked(bool isClosed)
        {
            foreach (var entry in _selectedDayEntry.EntryInputItemDataList)
            {
                if (entry.Type == 6)
                {
                    entry.CanModify = !_selectedDayEntry.IsReadOnlyMode;
                    continue;
                }

                if (_selectedDayEntry.IsReadOnlyMode)
                {
                    entry.CanModify = false;
                }
                else
                {
                    entry.CanModify = entry.IsEditableWhenClose() || !isClosed;
                }

                entry.IsClosed = isClosed;

                if (isClosed && entry.Type != 5)
                {
                    entry.Value = string.Empty;
                }
            }

            OnPropertyChanged(nameof(IsSubmitEnabled));
        }


        private void ShowCloseStatusForSelectedDay()
        {
            bool isClosed = _selectedDayEntry.IsClosed();
            OnClosedChecked(isClosed);
        }


        private bool HasFieldValueChanges()
        {
            return EntryInputItemDataList.Any(entry => EntryValueHasChanged(entry.Type, entry.Value));
        }

        private bool AllEntriesInDayAreValid()
        {
            return EntryInputItemDataList.All(c => string.IsNullOrWhiteSpace(c.ValidationText));
        }

        /// <summary>
        /// Both sides go through GetUnformattedValue, so only unformatted differences count. A type
        /// missing from the snapshot throws KeyNotFoundException.
        /// </summary>
        private bool EntryValueHasChanged(int entryType, string? entryValue)
        {
            var origValue = HelperMethodsUtil.GetUnformattedValue(_origEntryValues[entryType], entryType);
            var currentValue = HelperMethodsUtil.GetUnformattedValue(entryValue, entryType);

            return origValue != currentValue;
        }


        private void SetOrigEntries(DayEntryEntity daySales)
        {
            _origEntryValues.Clear();

            foreach (var eDefinition in daySales.EntryInputItemDataList)
            {
                // Dictionary.Add throws if two entries share a type.
                _origEntryValues.Add(eDefinition.Type, eDefinition.Value);
            }
        }

        private void EnableEntriesOfSelectedDay()
        {
            foreach (var entry in _selectedDayEntry.EntryInputItemDataList)
            {
                if (_selectedDayEntry.IsReadOnlyMode)
                {
                    entry.CanModify = false;
                }
                else
                {
                    var isClosed = _selectedDayEntry.IsClosed();

                    entry.CanModify = entry.IsEditableWhenClose() || !isClosed;
                }
            }
        }

        /// <summary>
        /// Only the entity's read-only flag is cleared. _isReadOnlyMode keeps its load-time value.
        /// </summary>
        private void OnEdit()
        {
            _selectedDayEntry.IsReadOnlyMode = false;
            EnableEntriesOfSelectedDay();
            CheckTolerance();
            ShowEditButton = false;
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }


        private void OnInfoTapped(string? info)
        {
            if (string.IsNullOrEmpty(info)) return;

            var config = new ToastConfig(info);
            config.Position = ToastPosition.Bottom;
            config.BackgroundColor = Color.SteelBlue;
            config.MessageTextColor = Color.White;
            config.Duration = TimeSpan.FromSeconds(3);

            _userDialogs.Toast(config);
        }

        /// <summary>
        /// Distinct entry types whose current value differs from the snapshot. These are passed to
        /// SubmitDayEntry.
        /// </summary>
        private IEnumerable<int> GetIdsOfEntriesWithValueChanges()
        {
            //Entry Type
            var hasChangedEntries = EntryInputItemDataList.Where(e => EntryValueHasChanged(e.Type, e.Value))
                                                            .Select(c => c.Type).Distinct();
            return hasChangedEntries;
        }


        private void BroadcastEntryUpdate()
        {
            if (_refreshMenuOnPostSubmission)
            {
                //We need Page Reload so all form related values are updated accordingly
                _messagingHub.BroadcastMessage("ReloadMenuPage");
            }
            if (_refreshMissingSalesPageOnPostSubmission)
            {
                _messagingHub.BroadcastMessage("AmendmentOfHistorySalesEntry");
            }
        }

        private async Task OnSubmitDayEntry()
        {
            // Built before the try so that the error handlers have user, centre and retailer
            // context. Missing values show as "N/A".
            InfoPopupDialogParam infoParam = new InfoPopupDialogParam
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = CentreName ?? "N/A",
                RetailerName = RetailerName ?? "N/A"
            };

            try
            {
                IsBusy = true;

                IEnumerable<int> idsWithValueChanges = GetIdsOfEntriesWithValueChanges();

                // Errors are cleared, messages broadcast and the page popped only after a
                // successful submit. Any failure keeps the page open, and IsBusy is reset in
                // finally.
                await _entriesManager.SubmitDayEntry(_selectedDayEntry, idsWithValueChanges);

                ClearErrors();

                BroadcastEntryUpdate();

                await _navigationService.PopPage();
            }
            catch (UnAuthorizedException)
            {
                // An authorization failure goes to alert and logout instead of the error list.
                await ShowAuthenticationPage();
            }
            catch (CustomAggregateException agEx)
            {
                LogError(agEx);
                AddToErrorMessageList(infoParam, agEx.Messages);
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

        private async Task ShowAuthenticationPage()
        {
            await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
            await ProcessUserLogout(_userLoginService);
        }


        /// <summary>
        /// Uses the first entry whose type is a sale-amount type and applies its tolerance result
        /// to every entry of the day.
        /// </summary>
        private void CheckTolerance()
        {
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();

            //1) Get _selectedDayEntryDate current value of sale amount
            var currentSEntry = _selectedDayEntry.EntryInputItemDataList.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Type));

            //2) Calculate the OutOfTolerance ON
            if (currentSEntry.IsOutOfTolerance())
            {
                UpdateTolerance(true);
            }
            else UpdateTolerance(false);  //reset back
        }

        private void UpdateSaleAmountHasChangedForValidation()
        {
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();

            //1)Get entry with sale amount
            var entryWithSaleAmountType = EntryInputItemDataList.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Type));
            // When no sale-amount entry exists, the flags are left unchanged. Otherwise every
            // entry gets the same HasChangedSaleAmount value.
            if (entryWithSaleAmountType != null)
            {
                bool hasChanged = EntryValueHasChanged(entryWithSaleAmountType.Type, entryWithSaleAmountType.Value);

                //2) Update each field component if sale amount has changed
                foreach (var entry in EntryInputItemDataList)
                {
                    entry.HasChangedSaleAmount = hasChanged;
                }
            }
        }


        private void UpdateTolerance(bool isOutTolerance)
        {
            foreach (var entry in _selectedDayEntry.EntryInputItemDataList)
            {
                entry.IsOutToleranceSaleAmount = isOutTolerance;
            }
        }


        private void UpdateHasPreviousSaleAmount()
        {
            var entryDefinitionsIDsForSaleAmount = HelperMethodsUtil.GetEntryIdsForSaleAmount();

            // FirstOrDefault on the dictionary returns a default pair with a null value when
            // nothing matches, so a missing entry counts as empty.
            var saleAmountEntryOrignVal = _origEntryValues.FirstOrDefault(c => entryDefinitionsIDsForSaleAmount.Contains(c.Key));
            var lfSalesEntryOrignVal = _origEntryValues.FirstOrDefault(c => c.Key == 6);
            var hasPreviousSaleAmount = !string.IsNullOrEmpty(saleAmountEntryOrignVal.Value)
                                        || lfSalesEntryOrignVal.Value == "true";

            foreach (var entry in EntryInputItemDataList)
            {
                entry.HasPreviousSaleAmount = hasPreviousSaleAmount;
            }

            // Without a previous sale amount the day opens for editing whatever the read-only
            // request. The entity flag is cleared and tolerance runs, but ShowEditButton and
            // _isReadOnlyMode are not changed.
            if (!hasPreviousSaleAmount)
            {
                _selectedDayEntry.IsReadOnlyMode = false;

                CheckTolerance();
                OnPropertyChanged(nameof(IsSubmitEnabled));
            }
        }

        #endregion
    }
}

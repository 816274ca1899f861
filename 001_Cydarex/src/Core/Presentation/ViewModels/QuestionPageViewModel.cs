/*
 * Shows one happiness question with selectable options, sends the chosen answer through the
 * GraphQL manager, and then opens the thanks page. InitializeWithParam parses the question's
 * option string into labels and builds OptionItems, each numbered by its position. If the server
 * already holds a response, the matching option is preselected. The view reports the user's pick
 * through OnOptionSelectedAction, which sets Answer and the _hasResponse flag. SubmitAnswerCommand
 * posts the label text, then counts outstanding sales entries according to the retailer's
 * collection type so the thanks page knows about any gaps. IsSubmitEnabled is computed rather than
 * stored, so each method that changes its inputs raises its change notification itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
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
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Question page View Model
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class QuestionPageViewModel : PageViewModelBase, IInitializable<QuestionPageParam>
    {
        private readonly IUserInfoManager _userInfoManager;
        private readonly IDailyEntriesManager _dailyEntriesManager;
        private readonly IWeeklyEntriesManager _weeklyEntriesManager;
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IUserLoginService _userLoginService;
        private readonly IErrorLogger _errorLogger;
        private readonly ITurnoverEntriesManager _turnoverEntriesManager;
        /// <summary>
        /// Set when the user picks an option, or when the server already held a response; while
        /// false, submitting does nothing.
        /// </summary>
        private bool _hasResponse;
        private Action<object> _onOptionSelectedAction;
        private ActiveHappinessQuestionData _getActiveHappinessQuestionData;
        private SaveHappinessQuestionData _saveHappinessQuestionData;
        private System.Collections.Generic.IEnumerable<OptionItem> _optionItems;
        private string _question;
        /// <summary>
        /// Holds the Value (list position) of the chosen option, not its label; null means no
        /// option is matched or picked.
        /// </summary>
        private int? _answer;
        /// <summary>
        /// True when the question data already carries a non-empty Response from an earlier
        /// submission.
        /// </summary>
        private bool _hasResponded;
        /// <summary>
        /// Set by the CheckMissing methods after a successful submit and passed on to the thanks
        /// page.
        /// </summary>
        private bool _hasMissingEntries;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionPageViewModel"/> class.
        /// </summary>
        public QuestionPageViewModel(
            IOrientationHandler orientationHandler,
            IUserInfoManager userInfoManager,
            IDailyEntriesManager dailyEntriesManager,
            IWeeklyEntriesManager weeklyEntriesManager,
            INavigationService navigationService,
            IUserDialogs userDialogs,
            IGraphQLManager graphQLManager,
            IUserLoginService userLoginService,
            IErrorLogger errorLogger,
            ITurnoverEntriesManager turnoverEntriesManager)
            : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _dailyEntriesManager = dailyEntriesManager;
            _weeklyEntriesManager = weeklyEntriesManager;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _graphQLManager = graphQLManager;
            _userLoginService = userLoginService;
            _errorLogger = errorLogger;
            _turnoverEntriesManager = turnoverEntriesManager;

            // The base class hides the navigation bar by default, so this page turns it on.
            ShowNavigationBar = true;

            // Marks the orientation handler as portrait and forces a rotation only if the display
            // is currently landscape.
            RotatePortait();

            // OnOptionSelected finishes synchronously, so dropping the Task it returns loses no
            // work.
            OnOptionSelectedAction = new Action<object>((object o) =>
            {
                OnOptionSelected(o);
            });

            // Only OnSubmitAnswer runs here; it returns without posting when no answer has been
            // picked or loaded.
            SubmitAnswerCommand = new Command(async ()
                => await OnSubmitAnswer());
        }

        /// <summary>
        /// Gets the submit answer command.
        /// </summary>

        public ICommand SubmitAnswerCommand { get; }

        /// <summary>
        /// Gets or sets the on option selected action.
        /// </summary>
        /// <value>The on option selected action.</value>
        public Action<object> OnOptionSelectedAction
        {
            get => _onOptionSelectedAction;
            set => SetProperty(ref _onOptionSelectedAction, value);
        }

        /// <summary>
        /// Gets the active happiness questionand answer data
        /// </summary>
        public ActiveHappinessQuestionData GetActiveHappinessQuestionData
        {
            get => _getActiveHappinessQuestionData;
            set => SetProperty(ref _getActiveHappinessQuestionData, value);
        }

        /// <summary>
        /// Gets post happiness option data response.
        /// </summary>
        public SaveHappinessQuestionData SaveHappinessQuestionData
        {
            get => _saveHappinessQuestionData;
            set => SetProperty(ref _saveHappinessQuestionData, value);
        }

        /// <summary>
        /// Gets or sets the option items.
        /// </summary>
        /// <value>The option items.</value>
        public System.Collections.Generic.IEnumerable<OptionItem> OptionItems
        {
            get => _optionItems;
            set => SetProperty(ref _optionItems, value);
        }

        /// <summary>
        /// Gets the question.
        /// </summary>

        public string Question
        {
            get => _question;
            set => SetProperty(ref _question, value);
        }

        /// <summary>
        /// Gets or sets the answer.
        /// </summary>
        /// <value>The answer.</value>
        public int? Answer
        {
            get => _answer;
            set => SetProperty(ref _answer, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="QuestionPageViewModel"/> has responded.
        /// </summary>

        public bool HasResponded
        {
            get => _hasResponded;
            set => SetProperty(ref _hasResponded, value);
        }

        /// <summary>
        /// Gets a value whether to enable Submit button
        /// It is enabled if the Options are selected 
        /// </summary>
        public bool IsSubmitEnabled
            => _hasResponse && !IsNetworkOffline;

        /// <summary>
        /// Stays false until a collection-type check runs; a type with no check keeps whatever
        /// value it had before.
        /// </summary>
        public bool HasMissingEntries
        {
            get { return _hasMissingEntries; }
            set { SetProperty(ref _hasMissingEntries, value); }
        }

        /// <summary>
        /// Retrieves the centre name
        /// </summary>
        public string CentreName
            => App.RetailerInfo?.CentreName;

        /// <summary>
        /// Retrieves the centreGuid
        /// </summary>
        public string CentreGuid
            => App.RetailerInfo?.CentreGuid.ToString();

        /// <summary>
        /// Retrieves the retailerName
        /// </summary>
        public string RetailerName
            => App.RetailerInfo?.RetailerName;

        /// <summary>
        /// Initialize this instance with the parameters.
        /// </summary>
        /// <param name="param">Parameter.</param>
        public Task InitializeWithParam(QuestionPageParam param = null)
        {
            // The Task from LoadProperties is already complete, so the call finishes before this
            // method returns.
            LoadProperties(param);

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);

            // IsSubmitEnabled reads IsNetworkOffline, which the base call has just updated, so
            // bound controls must be told to re-read it.
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        /// <summary>
        /// Loads the properties.
        /// </summary>
        /// <param name="param">Parameter.</param>
        private Task LoadProperties(QuestionPageParam param)
        {
            // Expects a non-null param; when its question data is null nothing is loaded and the
            // option list stays unset.
            if (param.ActiveHappinessQuestionData != null)
            {
                // Receive happiness option data [from API] to bind to the UI
                this.GetActiveHappinessQuestionData = param.ActiveHappinessQuestionData;
                this.Question = GetActiveHappinessQuestionData?.Question;

                var options = GetActiveHappinessQuestionData?.Options;
                var optionDataResponse = ParseOptionDataResponse(options);

                // If parsing yields no labels, OptionItems is never built and _hasResponse stays
                // false, so submit remains disabled.
                if (optionDataResponse != null && optionDataResponse.Count > 0)
                {
                    // DataBind the happiness data to the UI
                    CreateOptionSelectionItems(optionDataResponse);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Parse [happiness] option data received.
        /// </summary>
        /// <param name="optionsData"></param>
        private System.Collections.Generic.List<string> ParseOptionDataResponse(string optionsData)
        {
            // An empty or null input returns this empty list rather than null.
            var optionDataResponse = new System.Collections.Generic.List<string>();

            if (!string.IsNullOrEmpty(optionsData))
            {
                // Parse the happiness question data received
                // Remove the square brackets enclosing the string
                System.Collections.Generic.List<string> responseOptions = optionsData.Substring(1, optionsData.Length - 2).Trim().Split(',').ToList();
                var options = new System.Collections.Generic.List<string>();

                foreach (var responseOption in responseOptions)
                {
                    // Braces and the "Text=" prefix are removed wherever they appear, so an option
                    // whose text holds a comma, a brace or "Text=" yields changed or extra labels.
                    string trimStartAndEnd = responseOption.Replace("{", string.Empty).Trim();
                    string trimExtras = trimStartAndEnd.Replace("}", string.Empty).Trim();
                    options.Add(trimExtras);
                }

                foreach (var option in options)
                {
                    // Continuing the example, "Text=Happy" becomes "Happy" and "Text=Sad" becomes
                    // "Sad".
                    string value = option.Replace("Text=", string.Empty);
                    optionDataResponse.Add(value);
                }
            }
            return optionDataResponse;
        }

        /// <summary>
        /// Creates an option selection items for happiness options available
        /// </summary>
        /// <param name="options">Options happiness data.</param>
        private void CreateOptionSelectionItems(System.Collections.Generic.List<string> options)
        {
            // HasResponded has to be set before the loop, because each item's IsSelected depends
            // on it.
            HasResponded = !String.IsNullOrEmpty(GetActiveHappinessQuestionData?.Response);
            var count = 0;
            var optionItems = new System.Collections.Generic.List<OptionItem>();
            OptionItem optionItem;

            foreach (var option in options)
            {
                // Value is the zero-based position, so "Happy" gets 0 and "Sad" gets 1; Answer and
                // OnSubmitAnswer rely on this numbering.
                optionItem = new OptionItem
                {
                    LabelText = option,
                    Value = count++,
                    IsSelected = HasResponded ? option.Equals(GetActiveHappinessQuestionData?.Response) : false
                };
                optionItems.Add(optionItem);
            }

            OptionItems = new System.Collections.Generic.List<OptionItem>(optionItems); // Bind Happiness option data to the UI
            // Example: a stored Response "Sad" gives Answer 1, while a stored Response that
            // matches no label gives null.
            Answer = HasResponded == false ? default(int?) : (int?)OptionItems.FirstOrDefault(x => x.LabelText == GetActiveHappinessQuestionData?.Response)?.Value;
            // When a stored response matches no label, Answer is null but _hasResponse is still
            // true, so submitting resends the stored Response text unchanged.
            _hasResponse = Answer == null ? HasResponded : true;
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }

        /// <summary>
        /// Enables submit when an option is selected
        /// </summary>
        /// <returns>task</returns>
        /// <param name="selectedOption">Selected option.</param>
        private Task OnOptionSelected(object selectedOption)
        {
            // The view must pass the option's Value as a boxed int, because any other type makes
            // this cast throw InvalidCastException.
            Answer = (int)selectedOption;
            _hasResponse = true;
            OnPropertyChanged(nameof(IsSubmitEnabled));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fetch selected value to be sent to API
        /// </summary>
        /// <returns>task</returns>
        private async Task OnSubmitAnswer()
        {
            if (_hasResponse == true)
            {
                // With Answer set, the label of the option whose Value equals it is sent; with
                // Answer null, the stored Response text is sent instead.
                var response = Answer != null ? OptionItems.FirstOrDefault(x => (int)x.Value == Answer).LabelText : GetActiveHappinessQuestionData.Response;// fetch selected answer text
                await CreateHappinessQuestionData(response);
            }
        }

        /// <summary>
        /// Creates the happiness question data
        /// </summary>
        /// <param name="response">Response.</param>
        private async Task CreateHappinessQuestionData(string response)
        {
            // Built before the try block so both catch handlers can attach user, centre and
            // retailer details to the error dialog.
            var infoParam = new InfoPopupDialogParam
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = this.CentreName ?? "N/A",
                RetailerName = this.RetailerName ?? "N/A",
            };

            try
            {
                IsBusy = true;

                // Clears any earlier error dialog data so that a failed earlier attempt does not
                // show once this one succeeds.
                ClearErrors();

                // Post Happiness Data to the API
                SaveHappinessQuestionData = await _graphQLManager.CreateHappinessQuestionData(response, this.CentreGuid);

                // A null result raises no error: there is no toast and no navigation, and the user
                // stays on the page with submit still enabled.
                if (SaveHappinessQuestionData != null)
                {
                    _userDialogs.Toast("Sucessfully submitted your response!");
                    await NavigateToThanksPage();
                }
            }
            catch (UnAuthorizedException)
            {
                // The alert is awaited first so the user dismisses it before the logout replaces
                // the main page with the login launcher.
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleUnauthenticated);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                // An empty title makes AddToErrorMessageList fall back to the default popup title.
                AddToErrorMessageList(infoParam, new[] { ex.Message }, string.Empty);
            }
            finally
            {
                // Runs on every path, including after navigation to the thanks page, so the busy
                // state is always cleared.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Navigates to thanks page.
        /// </summary>
        private async Task NavigateToThanksPage()
        {
            // The collection type decides which manager is asked for its outstanding count; any
            // other value skips the check, and the thanks page still opens.
            switch (App.RetailerInfo.CollectionType)
            {
                case SaleCollectionType.DailyInput:
                    await CheckMissingDailyDataEntries();
                    break;
                case SaleCollectionType.WeeklyInput:
                    await CheckMissingWeeklyDataEntries();
                    break;
                case SaleCollectionType.MonthlyInput:
                    await CheckMissingMonthlyDataEntries();
                    break;
                default:
                    break;
            }

            // HasMissingEntries is read only after the awaited check has finished, so the thanks
            // page gets the fresh result.
            var thanksParam = new ThanksPageParam
            {
                HasMissingEntries = this.HasMissingEntries
            };

            await _navigationService.PushToThanksPage(thanksParam);
        }

        /// <summary>
        /// Determine if the past weeks entries are fullfilled.
        /// </summary>
        /// <returns>task</returns>
        private async Task<bool> IsCompleteLastWeekDayEntries()
        {
            // On a caught error the helper returns null, and the null-conditional call below then
            // passes null to the extension method.
            var lastWeekDayEntries = await GetLastWeekDayEntries();
            var lastWeekEntries = lastWeekDayEntries?.ToList();
            return lastWeekEntries.IsCompleteDailySalesEntryForTheWeek();
        }

        /// <summary>
        /// Gets last the week day entries.
        /// </summary>
        /// <returns>Last week entries</returns>
        private async Task<System.Collections.Generic.IEnumerable<DayEntryEntity>> GetLastWeekDayEntries()
        {
            // Same error context as in CreateHappinessQuestionData, built outside the try block
            // for the catch handlers.
            var infoParam = new InfoPopupDialogParam
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = this.CentreName ?? "N/A",
                RetailerName = this.RetailerName ?? "N/A",
            };

            try
            {
                IsBusy = true;

                ClearErrors();

                // The return inside try still runs the finally block, so IsBusy is reset before
                // the caller gets the entries.
                var lastWeekEntry = await _dailyEntriesManager.FetchLastWeekDayEntries();
                return lastWeekEntry;
            }
            catch (UnAuthorizedException)
            {
                // Same unauthenticated handling as for submit, but under the API request title
                // instead of the unauthenticated title.
                await _userDialogs.AlertAsync(ErrorMessageConstants.MessageUnauthenticated, ErrorMessageConstants.TitleApiRequest);
                await ProcessUserLogout(_userLoginService);
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                AddToErrorMessageList(infoParam, new[] { ex.Message }, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }

            // Reached only after one of the catch blocks has handled an exception.
            return null;
        }

        private async Task CheckMissingDailyDataEntries()
        {
            var oustandingHistoryDataCount = await _dailyEntriesManager.FetchOutstandingHistoryDataCount(true);
            // Any count above zero counts as missing entries; zero or a negative count gives
            // false.
            this.HasMissingEntries = oustandingHistoryDataCount > 0;
        }

        private async Task CheckMissingWeeklyDataEntries()
        {
            var oustandingHistoryDataCount = await _weeklyEntriesManager.FetchOutstandingHistoryDataCount();
            // The weekly manager is called with no arguments, unlike the daily one.
            this.HasMissingEntries = oustandingHistoryDataCount > 0;
        }

        private async Task CheckMissingMonthlyDataEntries()
        {
            var oustandingHistoryDataCount = await _turnoverEntriesManager.FetchOutstandingHistoryDataCount();
            // Turnover entries stand in for the monthly collection type, using the same
            // count-above-zero rule.
            this.HasMissingEntries = oustandingHistoryDataCount > 0;
        }
    }
}

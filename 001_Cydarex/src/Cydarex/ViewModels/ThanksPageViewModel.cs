/*
 * Backs the thanks page. It shows whether entries are missing and offers two options, "Yes" (value
 * 1) and "No" (value 2). Choosing Yes pops to the root page and then opens the missing-data page
 * that matches the retailer's sale collection type. Any other choice, like the back-to-home
 * command, only pops to the root.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Infrastructure;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Xamarin.Forms;
namespace Cydarex.ViewModels
{
    public class ThanksPageViewModel : PageViewModelBase, IInitializable<Models.Parameters.ThanksPageParam>
    {
        private readonly INavigationService _navigationService;
        private System.Action<object> _onOptionSelectedAction;
        private System.Collections.Generic.IEnumerable<OptionItem> _optionItems;
        private bool _hasMissingEntries;
        public ThanksPageViewModel(IOrientationHandler orientationHandler, INavigationService navigationService)
            : base(navigationService, orientationHandler)
        {
            _navigationService = navigationService;
            ShowNavigationBar = true;
            ShowNavigationBarLogo = true;
            FriendlyErrorMessage = ErrorMessageConstants.MessageGenericRetryAgain;
            RotatePortait();
            // Exposed as a bindable action so the view can pass in the selected option's value.
            // The async lambda makes it fire-and-forget.
            OnOptionSelectedAction = new System.Action<object>(async (object o) => { await OnOptionSelected(o); });
            BackToHomeCommand = new Command(async () => await OnBackToHome());
        }

        /// <summary>
        /// Command for back to home
        /// </summary>
        public ICommand BackToHomeCommand { get; set; }

        /// <summary>
        /// Has missing data flag 
        /// </summary>
        public bool HasMissingEntries
        {
            get => _hasMissingEntries;
            set => SetProperty(ref _hasMissingEntries, value);
        }

        /// <summary>
        /// Selected Action Option 
        /// </summary>
        public System.Action<object> OnOptionSelectedAction
        {
            get => _onOptionSelectedAction;
            set => SetProperty(ref _onOptionSelectedAction, value);
        }

        /// <summary>
        /// Option Items
        /// </summary>
        public System.Collections.Generic.IEnumerable<OptionItem> OptionItems
        {
            get => _optionItems;
            set => SetProperty(ref _optionItems, value);
        }

        /// <inheritdoc/>
        public Task InitializeWithParam(Models.Parameters.ThanksPageParam param)
        {
            // Copied from the navigation parameter; the options below are built the same way in
            // either case.
            HasMissingEntries = param.HasMissingEntries;

            // The values 1 and 2 must match the check in OnOptionSelected, where only 1 counts as
            // Yes.
            OptionItems = new OptionItem[] { new OptionItem { LabelText = "Yes, take me to the missing data", Value = 1 }, new OptionItem
            {
                LabelText = "No, I'll do it later", Value = 2
            } };
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handle tapping of back to home button
        /// </summary>
        private Task OnBackToHome()
        {
            return _navigationService.PopToRootPage();
        }

        /// <summary>
        /// Handles selection of option
        /// </summary>
        /// <param name="selectedOption">Selected option item</param>
        private async Task OnOptionSelected(object selectedOption)
        {
            // The object is unboxed with a cast, so it must be a boxed int; any other type throws
            // InvalidCastException.
            var isYesAnswer = ((int)selectedOption == 1);
            if (isYesAnswer)
            {
                // Popping first puts the missing-data page directly above the root page.
                await _navigationService.PopToRootPage();
                // A collection type other than these three leaves the user on the root page.
                switch (App.RetailerInfo.CollectionType)
                {
                    case SaleCollectionType.DailyInput:
                        await _navigationService.PushToMissingDailySalesPage();
                        break;
                    case SaleCollectionType.WeeklyInput:
                        await _navigationService.PushToWeeklyEntryHistoricalSalesPage();
                        break;
                    case SaleCollectionType.MonthlyInput:
                        await _navigationService.PushToTurnoverHistoricalSalesPage();
                        break;
                }
                return;
            }

            await _navigationService.PopToRootPage();
        }
    }
}

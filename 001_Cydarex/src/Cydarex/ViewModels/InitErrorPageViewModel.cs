/*
 * Shows start-up error messages together with the user's and retailer's details, and lets the user
 * rerun app initialization. InitializeWithParam builds the contact details and hands them, with
 * the incoming error messages, to AddToErrorMessageList in the base class. Retry reruns the
 * bootstrap, keeping IsBusy set for its duration.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using Cydarex.Models.Entities;
using Rg.Plugins.Popup.Services;
using Cydarex.Infrastructure;
using Cydarex.Services;
using Cydarex.Models.Parameters;
using Cydarex.Managers;

namespace Cydarex.ViewModels
{
    public class InitErrorPageViewModel : PageViewModelBase, IInitializable<InitErrorPageParam>
    {
        #region Private Fields
        private readonly IUserInfoManager _userInfoManager;
        private readonly IAppBootstrap _bootstrap;
        #endregion

        #region Constructor
        public InitErrorPageViewModel( IOrientationHandler orientationHandler, IUserInfoManager userInfoManager, INavigationService navigationService, IAppBootstrap bootstrap) : base(navigationService, orientationHandler)
        {
            _userInfoManager = userInfoManager;
            _bootstrap = bootstrap;
            RotatePortait();
            RetryCommand = new Command(async () => { await OnRetry(); });
        }

        #endregion

        #region Public Properties
        public ICommand RetryCommand { get; set; }
        #endregion

        #region Public Methods
        public Task InitializeWithParam(InitErrorPageParam param = null)
        {
            // Each field falls back to "N/A" when the manager, its UserInfo or App.RetailerInfo is
            // null.
            InfoPopupDialogParam errorMessageStrings = new InfoPopupDialogParam
            {
                UserEmail = _userInfoManager?.UserInfo?.Email.ToString() ?? "N/A",
                CentreName = App.RetailerInfo?.CentreName.ToString() ?? "N/A",
                RetailerName = App.RetailerInfo?.RetailerName.ToString() ?? "N/A",

            };
            // Requires a non-null param, since its ErrorMessageList is read directly.
            AddToErrorMessageList(errorMessageStrings, param.ErrorMessageList);
            return Task.CompletedTask;
        }
        #endregion

        #region Private Methods
        private async Task OnRetry()
        {
            try
            {
                IsBusy = true;
                await _bootstrap.Init();
            }
            catch (Exception ex)
            {
                // Exceptions from the bootstrap are logged and swallowed, so a failed retry leaves
                // this page in place and the user can tap Retry again.
                base.LogError(ex);
            }
            finally
            {
                // Runs on both success and failure, so the busy indicator never stays on.
                IsBusy = false;
            }
        }
        #endregion
    }
}

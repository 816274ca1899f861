/*
 * Sends App Center analytics events tagged with the current user's email, and lets callers switch
 * analytics collection on or off.
 */
using Microsoft.AppCenter.Analytics;
using Cydarex.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public class AppCenterAnalyticsService : IAppCenterAnalyticsService
    {
        private readonly IUserInfoManager _userInfoManager;
        private readonly IErrorLogger _errorLogger;

        public AppCenterAnalyticsService(IUserInfoManager userInfoManager, IErrorLogger errorLogger)
        {
            _userInfoManager = userInfoManager;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Records a "Page Visits" event with the page label and the user's email, or "N/A" when
        /// there is no user info or email. Any exception goes to the error logger instead of the
        /// caller.
        /// </summary>
        public void TrackPageVisit(string pageLabel)
        {

            try
            {
                var properties = new Dictionary<string, string>
                {
                    { "User", _userInfoManager.UserInfo?.Email ?? "N/A" },
                    { "Page", pageLabel }
                };
                Analytics.TrackEvent("Page Visits", properties);
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
                return;
            }
        }

        /// <summary>
        /// Returns App Center's task so the caller can await the change.
        /// </summary>
        public Task EnableAnalytics(bool enable)
        {
            return Analytics.SetEnabledAsync(enable);
        }
    }
}

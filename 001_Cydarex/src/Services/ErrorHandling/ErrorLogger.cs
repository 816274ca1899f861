/*
 * Starts App Center with the platform keys from the environment configuration, and reports handled
 * exceptions to App Center Crashes with the local time and current user name. SetUp has to start
 * App Center before the reports from Log can be sent.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Managers;
using System;
using System.Collections.Generic;

namespace Cydarex.Services
{
    public class ErrorLogger : IErrorLogger
    {
        private readonly IEnvironmentConfiguration _configuration;
        private readonly IUserDialogs _userDialogs;
        private readonly IUserInfoManager _userInfoManager;

        public ErrorLogger(IEnvironmentConfiguration configuration, IUserDialogs userDialogs, IUserInfoManager userInfoManager)
        {
            _configuration = configuration;
            _userDialogs = userDialogs;
            _userInfoManager = userInfoManager;
        }

        /// <summary>
        /// Function to log error
        /// </summary>
        /// <param name="ex">The eXception to log</param>
        public void Log(Exception ex)
        {

            // Falls back to "N/A" when the user info manager, its user info or the name is
            // missing.
            var userName = _userInfoManager?.UserInfo?.UserName ?? "N/A";


            var properties = new Dictionary<string, string> {
                { "LocalTime", DateTime.Now.ToLocalTime().ToString() },
                { "User",  userName  },
            };
            Crashes.TrackError(ex, properties);
        }

        public void SetUp()
        {
            // The secret string has the form "android=<key>;ios=<key>;", so App Center picks the
            // key for the running platform. Analytics and Crashes are the services started.
            AppCenter.Start("android=" + _configuration.AppCenterAndroidKey + ";" +
                        "ios=" + _configuration.AppCenteriOSKey + ";",
                        typeof(Analytics), typeof(Crashes));
        }
    }
}

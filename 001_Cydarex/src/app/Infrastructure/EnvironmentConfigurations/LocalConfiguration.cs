/*
 * Points every backend of the environment configuration at one local server origin, read from an
 * environment variable, while the keys and Cognito identifiers stay fixed values.
 */
using System;

namespace Cydarex.Infrastructure.EnvironmentConfigurations
{
    /// <summary>
    /// Every backend served from one local origin, the setting CYDAREX_SERVER_URL (e.g. "http://127.0.0.1:5080").
    /// </summary>
    public class LocalConfiguration : IEnvironmentConfiguration
    {
        public const string ServerUrlSetting = "CYDAREX_SERVER_URL";

        private readonly string _serverUrl;

        /// <summary>
        /// Reads the setting at construction, so an unset or blank variable makes the other
        /// constructor throw ArgumentException.
        /// </summary>
        public LocalConfiguration() : this(Environment.GetEnvironmentVariable(ServerUrlSetting))
        {
        }

        public LocalConfiguration(string serverUrl)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                throw new ArgumentException($"The setting {ServerUrlSetting} is not set.", nameof(serverUrl));
            }

            _serverUrl = serverUrl.Trim().TrimEnd('/');
        }

        public string SalesApiBaseUrl => _serverUrl + "/sales/";
        public string AppCenterAndroidKey => "<APPCENTER_ANDROID_KEY>";
        public string AppCenteriOSKey => "<APPCENTER_IOS_KEY>";
        public string CognitoUserPoolId => "eu-west-1_Cydarex";
        public string CognitoAppClientId => "cydarex-local";
        public string CognitoAuthUrl => _serverUrl;
        public string GraphQLClientBaseUrl => _serverUrl + "/graphql";
        // host:port only: the code prefixes "https://" and "wss://"
        public string GraphQLSubscriptionClientBaseUrl => new Uri(_serverUrl).Authority;
        public string MediaApiBaseUrl => _serverUrl;
        /// <summary>
        /// The centre id is appended to a fixed prefix as it stands, with no check on it.
        /// </summary>
        public string GetNotificationCentreTopicArn(string centreId)
        {
            return "arn:aws:sns:eu-west-1:000000000000:app-pipeline-notifications-local-alert-" + centreId;
        }
        public string DisplayText => "Local";
    }
}

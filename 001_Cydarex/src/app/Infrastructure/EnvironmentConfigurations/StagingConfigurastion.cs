/*
 * Supplies the staging values for IEnvironmentConfiguration: service endpoints, App Center keys,
 * Cognito identifiers and the "Staging" display name.
 */
namespace Cydarex.Infrastructure.EnvironmentConfigurations
{
    public class StagingConfiguration : IEnvironmentConfiguration
    {
        public string SalesApiBaseUrl => "https://sales-api.example/";
        public string AppCenterAndroidKey => "<STAGING_APPCENTER_ANDROID_KEY>";
        public string AppCenteriOSKey => "<STAGING_APPCENTER_IOS_KEY>";
        public string CognitoUserPoolId => "<COGNITO_USER_POOL_ID>";
        public string CognitoAppClientId => "<COGNITO_APP_CLIENT_ID>";
        public string CognitoAuthUrl => "https://auth.example";
        public string GraphQLClientBaseUrl => "https://graphql-api.example/graphql";
        /// <summary>
        /// A host name with no scheme, unlike the GraphQL query URL above it.
        /// </summary>
        public string GraphQLSubscriptionClientBaseUrl => "graphql-api.example";
        public string MediaApiBaseUrl => "https://media.example";
        /// <summary>
        /// Returns the fixed topic prefix with the centre id appended; C# string concatenation
        /// treats a null id as empty.
        /// </summary>
        public string GetNotificationCentreTopicArn(string centreId)
        {
            return "arn:aws:sns:eu-west-1:<AWS_ACCOUNT_ID>:app-pipeline-notifications-prod-alert-" + centreId;
        }
        public string DisplayText => "Staging";
    }
}

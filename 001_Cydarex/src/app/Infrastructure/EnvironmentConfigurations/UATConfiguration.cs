/*
 * Supplies the UAT values for IEnvironmentConfiguration: UAT hosts for the sales, auth, GraphQL
 * and media endpoints, plus UAT App Center and Cognito identifiers.
 */
namespace Cydarex.Infrastructure.EnvironmentConfigurations
{
    public class UATConfiguration : IEnvironmentConfiguration
    {
        public string SalesApiBaseUrl => "https://sales-api-uat.example/";
        public string AppCenterAndroidKey => "<UAT_APPCENTER_ANDROID_KEY>";
        public string AppCenteriOSKey => "<UAT_APPCENTER_IOS_KEY>";
        public string CognitoUserPoolId => "<UAT_COGNITO_USER_POOL_ID>";
        public string CognitoAppClientId => "<UAT_COGNITO_APP_CLIENT_ID>";
        public string CognitoAuthUrl => "https://auth-uat.example";
        public string GraphQLClientBaseUrl => "https://graphql-api-uat.example/graphql";
        public string GraphQLSubscriptionClientBaseUrl => "graphql-api-uat.example";
        public string MediaApiBaseUrl => "https://media-uat.example";
        /// <summary>
        /// Appends the centre id to the UAT alert topic prefix, so for id "42" the result ends in
        /// "-uat-alert-42".
        /// </summary>
        public string GetNotificationCentreTopicArn(string centreId)
        {
            return "arn:aws:sns:eu-west-1:<AWS_ACCOUNT_ID>:app-pipeline-notifications-uat-alert-" + centreId;
        }
        public string DisplayText => "UAT";
    }
}

/*
 * Per-environment settings: sales, GraphQL, subscription and media base URLs, App Center keys for
 * Android and iOS, Cognito pool, client and auth URL, display text, and a notification topic ARN
 * built from a centre id.
 */
namespace Cydarex.Infrastructure.EnvironmentConfigurations
{
    public interface IEnvironmentConfiguration
    {
        string SalesApiBaseUrl { get; }

        string AppCenterAndroidKey { get; }

        string AppCenteriOSKey { get; }

        string CognitoUserPoolId { get; }
        string CognitoAppClientId { get; }
        string CognitoAuthUrl { get; }
        string GraphQLClientBaseUrl { get; }
        string GraphQLSubscriptionClientBaseUrl { get; }
        string MediaApiBaseUrl { get; }

        string GetNotificationCentreTopicArn(string centreId);

        string DisplayText { get; } 
    }
}

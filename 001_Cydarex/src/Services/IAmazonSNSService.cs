/*
 * Contract over Amazon SNS: replacing the client from a key pair, creating a platform endpoint for
 * a device token, checking endpoint sync and subscription verification, finding or removing a
 * topic subscription, and setting endpoint attributes. The sync check returns a type nested in the
 * AmazonSNSService class.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public interface IAmazonSNSService
    {
        Task<string> GetSubscriptionArn(string topic, string endpointArn);
        void SetNewSNSClient(string AwsPublicKey, string AwsSecretKey);
        Task UnsubscribeFromTopic(string deviceSubscriptionArn);
        Task<string> CreatePlatformEndpoint(string deviceToken, string arn, string customUserData);
        Task<AmazonSNSService.VerifyEndpointIsSyncedResult> VerifyEndpointIsSynced(string endpointArn, string token);
        Task<bool> SubscriptionIsVerified(string subscriptionArn, string topicArn);
        Task SetEndpointAttribute(string endpointArn, Dictionary<string, string> attributes);
    }
}

/*
 * Keeps the device registered with Amazon SNS for push notifications and fetches emergency alerts
 * through GraphQL. The device token, the endpoint ARN and the subscription ARN are all held in the
 * cache wrapper, and each step reads what the one before saved. So the calls depend on order:
 * SaveDeviceToken, then SetupDeviceEndpointArn, then SubscribeToTopic, whose saved ARN
 * UnsubscribeFromTopic uses later. Each SNS call first goes through HasSNSClient, which creates
 * the client on first use from AWS credentials in environment variables. Without those
 * credentials, every SNS method returns without doing anything, or returns false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Infrastructure.EnvironmentConfigurations;
using Cydarex.Managers;
using Cydarex.Models.ItemModels;

namespace Cydarex.Services
{
    /// <summary>
    /// Push notifications: the device's SNS endpoint, its topic subscriptions and the emergency alerts to subscribe to
    /// </summary>
    public class NotificationsService : INotificationsService
    {
        /// <summary>
        /// The FCM platform application of the app, in the account of the centre topics
        /// </summary>
        private const string PlatformApplicationName = "app/GCM/Cydarex-Android";

        private readonly IAmazonSNSService _amazonSNSService;
        private readonly IGraphQLManager _graphQLManager;
        private readonly IMonkeyCacheWrapper _monkeyCache;
        private readonly IEnvironmentConfiguration _configuration;
        private readonly IUserInfoManager _userInfoManager;

        /// <summary>
        /// Set once, after the client is created, and never reset.
        /// </summary>
        private bool _hasSNSClient;

        public NotificationsService(IAmazonSNSService amazonSNSService,
                                    IGraphQLManager graphQLManager,
                                    IMonkeyCacheWrapper monkeyCache,
                                    IEnvironmentConfiguration configuration,
                                    IUserInfoManager userInfoManager)
        {
            _amazonSNSService = amazonSNSService;
            _graphQLManager = graphQLManager;
            _monkeyCache = monkeyCache;
            _configuration = configuration;
            _userInfoManager = userInfoManager;
        }

        public async Task<List<EmergencyAlertsItemModel>> QueryEmergencyAlertsItems()
        {
            var emergencyAlertsData = await _graphQLManager.QueryEmergencyAlertsData();

            // A null response and a null list both give an empty list, so callers can iterate
            // without null checks.
            return emergencyAlertsData?.EmergencyAlertsItemModel ?? new List<EmergencyAlertsItemModel>();
        }

        public void SaveDeviceToken(string deviceToken)
        {
            // Replaces any earlier token; the endpoint is only brought in line with it on the next
            // SetupDeviceEndpointArn.
            _monkeyCache.SaveToCache(deviceToken, CacheKeys.DeviceToken);
        }

        public async Task SetupDeviceEndpointArn()
        {
            var deviceToken = _monkeyCache.GetFromCache<string>(CacheKeys.DeviceToken);
            // With no client or no token nothing is registered, and any cached endpoint ARN stays
            // as it is.
            if (!HasSNSClient() || string.IsNullOrWhiteSpace(deviceToken))
            {
                return;
            }

            var endpointArn = _monkeyCache.GetFromCache<string>(CacheKeys.DeviceEndpointArn);
            if (!string.IsNullOrWhiteSpace(endpointArn))
            {
                var syncResult = await _amazonSNSService.VerifyEndpointIsSynced(endpointArn, deviceToken);
                if (syncResult.IsSynced)
                {
                    return;
                }

                // A check that ran without an exception but found the endpoint out of sync reuses
                // that endpoint. A check that threw falls through and creates a new endpoint,
                // which replaces the cached ARN.
                if (syncResult.Exception == null)
                {
                    // the endpoint exists but is disabled or holds an old token
                    await _amazonSNSService.SetEndpointAttribute(endpointArn, new Dictionary<string, string>
                    {
                        { "Token", deviceToken },
                        { "Enabled", "true" }
                    });
                    return;
                }
            }

            // The email is passed as null when no user info is loaded.
            endpointArn = await _amazonSNSService.CreatePlatformEndpoint(deviceToken, GetPlatformApplicationArn(), _userInfoManager.UserInfo?.Email);
            _monkeyCache.SaveToCache(endpointArn, CacheKeys.DeviceEndpointArn);
        }

        public async Task SubscribeToTopic(string topic)
        {
            var endpointArn = _monkeyCache.GetFromCache<string>(CacheKeys.DeviceEndpointArn);
            if (!HasSNSClient() || string.IsNullOrWhiteSpace(endpointArn))
            {
                return;
            }

            // Only one subscription ARN is cached, so subscribing to a second topic replaces the
            // one UnsubscribeFromTopic would remove.
            var subscriptionArn = await _amazonSNSService.GetSubscriptionArn(topic, endpointArn);
            _monkeyCache.SaveToCache(subscriptionArn, CacheKeys.DeviceSubscriptionArn);
        }

        public async Task UnsubscribeFromTopic()
        {
            var subscriptionArn = _monkeyCache.GetFromCache<string>(CacheKeys.DeviceSubscriptionArn);
            if (!HasSNSClient() || string.IsNullOrWhiteSpace(subscriptionArn))
            {
                return;
            }

            await _amazonSNSService.UnsubscribeFromTopic(subscriptionArn);
        }

        public async Task<bool> HasActiveSubscription(string topicArn, string subscriptionArn)
        {
            if (!HasSNSClient())
            {
                return false;
            }

            // Any failure of the verification call counts as no active subscription, so callers
            // never see that exception.
            try
            {
                return await _amazonSNSService.SubscriptionIsVerified(subscriptionArn, topicArn);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The SNS client takes the standard AWS_ACCESS_KEY_ID and AWS_SECRET_ACCESS_KEY settings; without them notifications stay off
        /// </summary>
        private bool HasSNSClient()
        {
            // The flag is set only on success, so every call made while the variables are missing
            // reads them again.
            if (!_hasSNSClient)
            {
                var accessKey = Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID");
                var secretKey = Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY");
                if (string.IsNullOrWhiteSpace(accessKey) || string.IsNullOrWhiteSpace(secretKey))
                {
                    return false;
                }

                _amazonSNSService.SetNewSNSClient(accessKey, secretKey);
                _hasSNSClient = true;
            }

            return true;
        }

        private string GetPlatformApplicationArn()
        {
            var topicArn = _configuration.GetNotificationCentreTopicArn(string.Empty);

            // Keeps the topic ARN up to and including its last colon and appends the application
            // name. For example, "arn:aws:sns:eu-west-2:123456789012:Centre" becomes
            // "arn:aws:sns:eu-west-2:123456789012:app/GCM/Cydarex-Android". With no colon,
            // LastIndexOf returns -1, so only the name is returned.
            return topicArn.Substring(0, topicArn.LastIndexOf(':') + 1) + PlatformApplicationName;
        }
    }
}

/*
 * Wraps Amazon SNS calls for mobile push: registering a device token as a platform endpoint,
 * subscribing that endpoint to a topic, checking or updating the endpoint, and unsubscribing. All
 * instances share one static client, which SetNewSNSClient creates. Until it exists,
 * CreatePlatformEndpoint, GetSubscriptionArn and SetEndpointAttribute return empty results. The
 * endpoint ARN from CreatePlatformEndpoint is the input that GetSubscriptionArn,
 * VerifyEndpointIsSynced and SetEndpointAttribute take.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Cydarex.Services {
    public class AmazonSNSService : IAmazonSNSService {
        /// <summary>
        /// Static, so a client set through any instance is used by every instance.
        /// </summary>
        private static IAmazonSimpleNotificationService _snsClient;

        /// <summary>
        /// Returns the endpoint ARN that SNS assigns for this device token under the given platform
        /// application.
        /// </summary>
        public async Task<string> CreatePlatformEndpoint(string deviceToken, string arn, string customUserData) {

            if (_snsClient == null)
                return string.Empty;

            CreatePlatformEndpointRequest createEndpointRequest = new CreatePlatformEndpointRequest() {
                Token = deviceToken,
                PlatformApplicationArn = arn,
                CustomUserData = customUserData
            };

            CreatePlatformEndpointResponse response = await _snsClient.CreatePlatformEndpointAsync(createEndpointRequest);
            return response.EndpointArn;
        }

        /// <summary>
        /// True only when the subscription's attributes name both the same subscription ARN and the
        /// given topic ARN.
        /// </summary>
        public async Task<bool> SubscriptionIsVerified(string subscriptionArn, string topicArn) {
            GetSubscriptionAttributesRequest request = new GetSubscriptionAttributesRequest() {
                SubscriptionArn = subscriptionArn
            };
            GetSubscriptionAttributesResponse resp = await _snsClient.GetSubscriptionAttributesAsync(request);
            return resp.Attributes["SubscriptionArn"] == subscriptionArn &&
                resp.Attributes["TopicArn"] == topicArn;
        }

        /// <summary>
        /// Synced means SNS lists the endpoint as enabled, compared case-insensitively with "true",
        /// and the endpoint holds the same token. SNS errors are returned in the result with their
        /// HTTP status rather than thrown.
        /// </summary>
        public async Task<VerifyEndpointIsSyncedResult> VerifyEndpointIsSynced(string endpointArn, string token) {
            VerifyEndpointIsSyncedResult result = new VerifyEndpointIsSyncedResult();

            try {
                GetEndpointAttributesResponse endpointResponse = await _snsClient.GetEndpointAttributesAsync(new GetEndpointAttributesRequest() {
                    EndpointArn = endpointArn
                });

                string enabledAttribute = endpointResponse.Attributes["Enabled"];
                string tokenAttribute = endpointResponse.Attributes["Token"];

                result.IsSynced = enabledAttribute.ToLower() == "true" && tokenAttribute == token;
                result.ResultStatusCode = HttpStatusCode.OK;
            }
            catch (AmazonSimpleNotificationServiceException ex) {
                result.IsSynced = false;
                result.ResultStatusCode = ex.StatusCode;
                result.Exception = ex;
            }

            return result;
        }

        /// <summary>
        /// Exception stays null and the status is OK after a successful lookup.
        /// </summary>
        public class VerifyEndpointIsSyncedResult {
            public bool IsSynced { get; set; }
            public Exception Exception { get; set; }
            public HttpStatusCode ResultStatusCode { get; set; }
        }

        /// <summary>
        /// Subscribes the endpoint to the topic with the "application" protocol and returns the new
        /// subscription ARN, or an empty string when no client has been set.
        /// </summary>
        public async Task<string> GetSubscriptionArn(string topic, string endpointArn) {
            if (_snsClient != null) {
                SubscribeRequest subscribeRequest = new SubscribeRequest(topic, "application", endpointArn);
                SubscribeResponse subscribeResponse = await _snsClient.SubscribeAsync(subscribeRequest);
                return subscribeResponse.SubscriptionArn;
            }

            return string.Empty;
        }

        /// <summary>
        /// Targets the EU West 1 region with the given key pair.
        /// </summary>
        public void SetNewSNSClient(string AwsPublicKey, string AwsSecretKey) {
            _snsClient = new AmazonSimpleNotificationServiceClient(AwsPublicKey, AwsSecretKey, RegionEndpoint.EUWest1);
        }

        public async Task UnsubscribeFromTopic(string deviceSubscriptionArn) {
            UnsubscribeRequest unSubscribeRequest = new UnsubscribeRequest(deviceSubscriptionArn);
            await _snsClient.UnsubscribeAsync(unSubscribeRequest);
        }

        public async Task SetEndpointAttribute(string endpointArn, Dictionary<string, string> attributes) {
            if (_snsClient == null)
                return;

            SetEndpointAttributesRequest setAttributeRequest = new SetEndpointAttributesRequest() {
                EndpointArn = endpointArn,
                Attributes = attributes
            };

            await _snsClient.SetEndpointAttributesAsync(setAttributeRequest);
        }
    }
}

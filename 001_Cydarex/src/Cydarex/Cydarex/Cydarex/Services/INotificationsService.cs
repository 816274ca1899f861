/*
 * Contract for notifications: querying emergency alerts, saving a device token, setting up its
 * endpoint ARN, topic subscribe and unsubscribe, and checking a subscription.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Models.ItemModels;

namespace Cydarex.Services
{
    public interface INotificationsService
    {
        Task<List<EmergencyAlertsItemModel>> QueryEmergencyAlertsItems();
        Task SubscribeToTopic(string topic);
        Task UnsubscribeFromTopic();
        void SaveDeviceToken(string deviceToken);
        Task SetupDeviceEndpointArn();
        Task<bool> HasActiveSubscription(string topicArn, string subscriptionArn);
    }
}

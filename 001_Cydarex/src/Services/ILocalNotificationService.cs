/*
 * Contract for local notifications: initializing, scheduling recurring greeting or messaging
 * notifications at a time, and cancelling recurring greetings.
 */
namespace Cydarex.Services
{
    public interface ILocalNotificationService
    {
        void Initialize();
        void CreateRecurringGreetingNotification(string title, string message, System.DateTime notifyTime, int notificationId);
        void CreateMessagingNotification(string title, string message, System.DateTime notifyTime);
        void CancelRecurringGreetingNotification();
    }
}

/*
 * Schedules local notifications through Plugin.LocalNotification. Greeting notifications repeat
 * weekly under ids the caller chooses and can later be cancelled together. Messaging notifications
 * are one-off, each numbered from a counter. Initialize asks for the notification permission only
 * when notifications are not already enabled.
 */
using System;
using System.Threading;
using Plugin.LocalNotification;
using Cydarex.Constants;
using Cydarex.Services;

namespace Cydarex.Droid.Services
{
    public class AndroidLocalNotificationService : ILocalNotificationService
    {
        #region Fields

        /// <summary>
        /// Cancelling uses only these three ids, so a greeting created under any other id stays
        /// scheduled.
        /// </summary>
        static readonly int[] GreetingNotificationIds =
        {
            LocalNotificationConstants.SundayNotificationId,
            LocalNotificationConstants.MondayNotificationId,
            LocalNotificationConstants.TuesdayNotificationId
        };

        int _messagingNotificationId = 1000;

        #endregion

        public async void Initialize()
        {
            if (!await LocalNotificationCenter.Current.AreNotificationsEnabled())
            {
                await LocalNotificationCenter.Current.RequestNotificationPermission();
            }
        }

        public void CreateRecurringGreetingNotification(string title, string message, DateTime notifyTime, int notificationId)
        {
            var request = new NotificationRequest
            {
                NotificationId = notificationId,
                Title = title,
                Description = message,
                Schedule = new NotificationRequestSchedule
                {
                    NotifyTime = notifyTime,
                    RepeatType = NotificationRepeat.Weekly
                }
            };

            LocalNotificationCenter.Current.Show(request);
        }

        public void CreateMessagingNotification(string title, string message, DateTime notifyTime)
        {
            var request = new NotificationRequest
            {
                NotificationId = Interlocked.Increment(ref _messagingNotificationId),
                Title = title,
                Description = message,
                Schedule = new NotificationRequestSchedule
                {
                    NotifyTime = notifyTime > DateTime.Now ? notifyTime : (DateTime?)null
                }
            };

            LocalNotificationCenter.Current.Show(request);
        }

        public void CancelRecurringGreetingNotification()
        {
            LocalNotificationCenter.Current.Cancel(GreetingNotificationIds);
        }
    }
}

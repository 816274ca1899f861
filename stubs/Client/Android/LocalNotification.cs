// Stand-in for Plugin.LocalNotification (Android): notifications are "shown" as a line "Notification: <title>:
// <message>" on the host's console (Cydarex.Stubs.StandInConsole) and kept in LocalNotificationCenter.Shown. A request
// whose time is now or past is shown at once; a later one waits on a timer (Android's alarm); a repeating one is shown
// at its next time and then again every period. On API 33+ the POST_NOTIFICATIONS permission gates the permission calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Cydarex.Stubs;

namespace Plugin.LocalNotification
{
    public enum NotificationRepeat { No, Daily, Weekly }

    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }

        public NotificationRepeat RepeatType { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
    }

    public interface INotificationService
    {
        Task<bool> Show(NotificationRequest request);
        bool Cancel(params int[] notificationIdList);
        Task<bool> AreNotificationsEnabled();
        Task<bool> RequestNotificationPermission();
    }

    public static class LocalNotificationCenter
    {
        /// <summary>The intent extra that marks an activity start as the tap on a notification (its id).</summary>
        public const string ReturnRequest = "Plugin.LocalNotification.RETURN_REQUEST";

        static readonly List<NotificationRequest> shown = new List<NotificationRequest>();
        static readonly Dictionary<int, Timer> pending = new Dictionary<int, Timer>();

        public static INotificationService Current { get; } = new Service();

        public static bool IsChannelCreated { get; private set; }

        /// <summary>Every notification shown so far, in order.</summary>
        public static IReadOnlyList<NotificationRequest> Shown { get { lock (shown) return shown.ToList(); } }

        /// <summary>The ids of the notifications waiting for their time.</summary>
        public static IReadOnlyList<int> Pending { get { lock (pending) return pending.Keys.ToList(); } }

        public static void CreateNotificationChannel() => IsChannelCreated = true;

        /// <summary>Whether the intent comes from a tap on one of the app's notifications.</summary>
        public static bool NotifyNotificationTapped(Intent intent) =>
            int.TryParse(intent?.GetStringExtra(ReturnRequest), out var id) && Shown.Any(n => n.NotificationId == id);

        static void Display(NotificationRequest request)
        {
            lock (shown)
                shown.Add(request);
            StandInConsole.Print($"Notification: {request.Title}: {request.Description}");
        }

        static void Schedule(NotificationRequest request, DateTime at)
        {
            lock (pending)
            {
                if (pending.Remove(request.NotificationId, out var old))
                    old.Dispose();
                var due = at - DateTime.Now;
                pending[request.NotificationId] = new Timer(_ => Fire(request, at), null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
            }
        }

        static void Fire(NotificationRequest request, DateTime at)
        {
            lock (pending)
            {
                if (!pending.Remove(request.NotificationId, out var timer))
                    return;
                timer.Dispose();
            }
            Display(request);
            var period = Period(request.Schedule.RepeatType);
            if (period > TimeSpan.Zero)
                Schedule(request, at + period);
        }

        static TimeSpan Period(NotificationRepeat repeat) =>
            repeat == NotificationRepeat.Daily ? TimeSpan.FromDays(1) : repeat == NotificationRepeat.Weekly ? TimeSpan.FromDays(7) : TimeSpan.Zero;

        sealed class Service : INotificationService
        {
            public Task<bool> Show(NotificationRequest request)
            {
                var at = request.Schedule?.NotifyTime;
                var period = Period(request.Schedule?.RepeatType ?? NotificationRepeat.No);
                if (period > TimeSpan.Zero && at.HasValue)
                {
                    while (at.Value <= DateTime.Now)
                        at += period;
                }
                if (at.HasValue && at.Value > DateTime.Now)
                    Schedule(request, at.Value);
                else
                {
                    Cancel(request.NotificationId);
                    Display(request);
                }
                return Task.FromResult(true);
            }

            public bool Cancel(params int[] notificationIdList)
            {
                lock (pending)
                    foreach (var id in notificationIdList)
                        if (pending.Remove(id, out var timer))
                            timer.Dispose();
                return true;
            }

            public Task<bool> AreNotificationsEnabled() => Task.FromResult(
                Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu ||
                Android.App.Application.Context?.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) == Permission.Granted);

            public async Task<bool> RequestNotificationPermission()
            {
                if (await AreNotificationsEnabled())
                    return true;
                Xamarin.Essentials.Platform.CurrentActivity?.RequestPermissions(new[] { Android.Manifest.Permission.PostNotifications }, 0x4C4E);
                return await AreNotificationsEnabled();
            }
        }
    }
}

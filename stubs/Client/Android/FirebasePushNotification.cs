// Stand-in for Plugin.FirebasePushNotification (Android, Firebase Cloud Messaging): Initialize (at process start) gets
// the device's registration token — made once, a GUID-based string kept in a file under Xamarin.Essentials
// FileSystem.AppDataDirectory, so it stays the same across runs — and, when the token is new (or reset), raises
// OnTokenRefresh once a handler is attached, on a worker thread as FCM's service does. No push message reaches this
// machine: OnNotificationReceived is there for the app to attach to and is never raised, and ProcessIntent has no
// notification data to open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Cydarex.Stubs;

namespace Plugin.FirebasePushNotification
{
    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; }
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static FirebasePushNotificationManager Instance { get; private set; } = new FirebasePushNotificationManager();

        FirebasePushNotificationTokenEventHandler tokenRefresh;
        bool refreshPending;

        public static string DefaultNotificationChannelId { get; set; } = "FirebasePushNotificationChannel";

        public static string DefaultNotificationChannelName { get; set; } = "General";

        public static NotificationImportance DefaultNotificationChannelImportance { get; set; } = NotificationImportance.Default;

        public string Token { get; private set; }

        /// <summary>At process start: a new process has no handlers yet; the token is read, or made when there is none.</summary>
        public static void Initialize(Context context, bool resetToken)
        {
            var path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "fcm-token");
            if (resetToken && File.Exists(path))
                File.Delete(path);
            var manager = new FirebasePushNotificationManager();
            if (File.Exists(path))
                manager.Token = File.ReadAllText(path).Trim();
            else
            {
                manager.Token = "fcm-" + Guid.NewGuid().ToString("N");
                File.WriteAllText(path, manager.Token);
                manager.refreshPending = true;
            }
            Instance = manager;
        }

        /// <summary>An activity started from a tapped push notification carries its data; the host starts the activity
        /// from the launcher or from a link only, so there is nothing to open.</summary>
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true) { }

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh
        {
            add
            {
                tokenRefresh += value;
                if (!refreshPending || Token == null)
                    return;
                refreshPending = false;
                var token = Token;
                Task.Run(() =>
                {
                    try { tokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token)); }
                    catch (Exception ex) { StandInConsole.Print("Unhandled exception in OnTokenRefresh: " + ex); }
                });
            }
            remove => tokenRefresh -= value;
        }

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
    }
}

/*
 * Sets up Firebase push notifications at process start, before any activity runs. On API 26 and
 * above it first sets the default notification channel, which those versions need.
 */
using System;
using Android.App;
using Android.Runtime;
using Plugin.FirebasePushNotification;
using Android;

namespace Cydarex.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Below API 26 notification channels do not exist, so no channel settings apply.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                FirebasePushNotificationManager.DefaultNotificationChannelId = "SB360_defaultChannelId";
                FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
                FirebasePushNotificationManager.DefaultNotificationChannelImportance = Android.App.NotificationImportance.High;
            }

            FirebasePushNotificationManager.Initialize(this, false);

        }

    }
}

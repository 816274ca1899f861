// Plays Android for the app, as Android's ActivityThread does on the main looper (Cydarex.Stubs.UiThread): the process
// starts (MainApplication is made and OnCreate runs), then MainActivity is launched with an intent — ACTION_MAIN from
// the launcher, or ACTION_VIEW with a link when one of MainActivity's intent filters takes it — and goes through
// OnCreate, OnStart and OnResume. The console host (Program) and the tests start and stop the app here.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Runtime;
using Cydarex.Droid;
using Cydarex.Stubs;

namespace Cydarex.Host
{
    public static class AndroidHost
    {
        public static MainApplication Application { get; private set; }

        public static MainActivity Activity { get; private set; }

        /// <summary>Starts the app's process and its activity; with a link, as the app link (deep link) it was opened with.
        /// An activity of an earlier start is stopped first.</summary>
        public static MainActivity Start(string link = null)
        {
            var intent = link == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
            if (link != null && !typeof(MainActivity).GetCustomAttributes<IntentFilterAttribute>().Any(f => Takes(f, intent)))
                throw new ArgumentException("No activity of the app opens " + link);
            UiThread.Start();
            Stop();
            // Android gives .NET's LocalApplicationData as the app's own files folder
            Environment.SetEnvironmentVariable("CYDAREX_APPDATA", Xamarin.Essentials.FileSystem.BaseDirectory);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Xamarin.Essentials.FileSystem.AppDataDirectory);
            return UiThread.Invoke(() =>
            {
                Application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
                Activity = new MainActivity { Intent = intent };
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
                return Activity;
            });
        }

        /// <summary>The person presses the back button.</summary>
        public static void Back() => UiThread.Invoke(() => Activity.OnBackPressed());

        /// <summary>The person leaves the app: the activity is paused and stopped (nothing when it has finished).</summary>
        public static void Stop()
        {
            var activity = Activity;
            if (activity == null)
                return;
            UiThread.Invoke(() =>
            {
                if (activity.State == ActivityState.Resumed)
                    activity.PerformPause();
                if (activity.State == ActivityState.Paused)
                    activity.PerformStop();
            });
        }

        static bool Takes(IntentFilterAttribute filter, Intent intent) =>
            filter.Actions.Contains(intent.Action) &&
            (filter.DataScheme == null || string.Equals(filter.DataScheme, intent.Data.Scheme, StringComparison.OrdinalIgnoreCase)) &&
            (filter.DataHost == null || string.Equals(filter.DataHost, intent.Data.Host, StringComparison.OrdinalIgnoreCase));
    }
}

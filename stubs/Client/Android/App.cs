// Stand-in for Mono.Android's Android.App, Android.Content and Android.Content.PM: the Application and Activity classes
// with the lifecycle the host (playing Android's ActivityThread) drives through the Perform* methods, intents,
// runtime permissions (a request is granted, as the person would, and answered on the main looper) and the manifest
// attributes. Finish() (also the default back press) ends the activity: pause, stop and destroy follow on the looper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Cydarex.Stubs;

namespace Android.App
{
    public enum NotificationImportance { None = 0, Default = 3, High = 4 }

    public enum Result { Ok = -1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : Context
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { Context = this; }

        /// <summary>The application's context (the latest Application made: one per process).</summary>
        public static Context Context { get; private set; }

        public virtual void OnCreate() { }
    }

    /// <summary>Where an activity is in its lifecycle.</summary>
    public enum ActivityState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

    public class Activity : Context
    {
        readonly List<string> requestedPermissions = new List<string>();
        ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

        public Intent Intent { get; set; }

        public ActivityState State { get; private set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed => State == ActivityState.Destroyed;

        /// <summary>Setting it turns the screen: Xamarin.Essentials' DeviceDisplay then reports the sides swapped.</summary>
        public ScreenOrientation RequestedOrientation
        {
            get => requestedOrientation;
            set
            {
                requestedOrientation = value;
                var display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                bool portrait = display.Height >= display.Width;
                bool wantPortrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.SensorPortrait;
                bool wantLandscape = value == ScreenOrientation.Landscape || value == ScreenOrientation.SensorLandscape;
                if (portrait && wantLandscape || !portrait && wantPortrait)
                {
                    Xamarin.Essentials.DeviceDisplay.SetMainDisplayInfo(new Xamarin.Essentials.DisplayInfo(display.Height, display.Width, display.Density,
                        wantPortrait ? Xamarin.Essentials.DisplayOrientation.Portrait : Xamarin.Essentials.DisplayOrientation.Landscape));
                    Cydarex.Stubs.StandInConsole.Print("Screen: turned to " + (wantPortrait ? "portrait" : "landscape"));
                }
            }
        }

        /// <summary>The view that has the focus (the platform renderers know it), else null.</summary>
        public Android.Views.View CurrentFocus => FindFocusedView();

        /// <summary>
        /// In this stub the base Activity never reports a focused view, so CurrentFocus is null
        /// unless a subclass overrides this; Android returns the view focused in the activity's
        /// window.
        /// </summary>
        internal virtual Android.Views.View FindFocusedView() => null;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>Android's default: the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        /// <summary>The person grants the permissions; the answer comes later on the main looper.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Every requested permission is granted with no dialog in this stub, even one the
            // manifest does not declare; Android shows the person a dialog and denies permissions
            // that are not declared.
            requestedPermissions.AddRange(permissions);
            Grant(permissions);
            var results = permissions.Select(CheckSelfPermission).ToArray();
            UiThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            UiThread.Post(() =>
            {
                if (State == ActivityState.Resumed)
                    PerformPause();
                if (State == ActivityState.Paused || State == ActivityState.Started)
                    PerformStop();
                if (State == ActivityState.Stopped || State == ActivityState.Created)
                    PerformDestroy();
            });
        }

        // Android's ActivityThread (the host) drives the lifecycle through these, in order.
        public void PerformCreate(Bundle savedInstanceState) => Move(ActivityState.Created, () => OnCreate(savedInstanceState), ActivityState.Initialized);
        public void PerformStart() => Move(ActivityState.Started, OnStart, ActivityState.Created, ActivityState.Stopped);
        public void PerformResume() => Move(ActivityState.Resumed, OnResume, ActivityState.Started, ActivityState.Paused);
        public void PerformPause() => Move(ActivityState.Paused, OnPause, ActivityState.Resumed);
        public void PerformStop() => Move(ActivityState.Stopped, OnStop, ActivityState.Paused, ActivityState.Started);
        public void PerformDestroy() => Move(ActivityState.Destroyed, OnDestroy, ActivityState.Stopped, ActivityState.Created);

        void Move(ActivityState to, Action callback, params ActivityState[] from)
        {
            if (!from.Contains(State))
                throw new InvalidOperationException($"{GetType().Name} cannot go from {State} to {to}");
            State = to;
            callback();
        }
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string InputMethodService = "input_method";

        // Runtime permissions are denied until granted; install-time ones (INTERNET...) are always granted.
        static readonly string[] runtimePermissions = { Manifest.Permission.PostNotifications };
        static readonly HashSet<string> granted = new HashSet<string>();

        public Permission CheckSelfPermission(string permission)
        {
            lock (granted)
                return !runtimePermissions.Contains(permission) || granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        internal static void Grant(IEnumerable<string> permissions)
        {
            lock (granted)
                granted.UnionWith(permissions);
        }

        /// <summary>
        /// Only "input_method" gives a manager in this stub, and any other name gives null, whereas
        /// Android returns a manager for each system service it knows.
        /// </summary>
        public virtual object GetSystemService(string name) =>
            name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        /// <summary>
        /// Nothing in this stub puts extras into an intent, so this lookup always gives null;
        /// Android's Intent returns what PutExtra stored under the name.
        /// </summary>
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, SensorLandscape = 6, SensorPortrait = 7 }
}

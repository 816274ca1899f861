// Stand-in for Xamarin.AndroidX.AppCompat (AppCompatActivity, AppCompatDelegate) and for the Android part of
// Xamarin.Forms (Xamarin.Forms.Platform.Android.FormsAppCompatActivity, Forms.Init(Activity, Bundle)): the activity
// shows the loaded Application on the text screen (TextScreen) and passes the activity's lifecycle on to it — start
// when the activity first starts, sleep when it stops, resume when it comes back — as well as app links (an
// ACTION_VIEW intent with a URI) and the back button.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }

    public abstract class AppCompatDelegate
    {
        public const int NightNo = 1;

        /// <summary>-1: follow the system.</summary>
        public static int DefaultNightMode { get; set; } = -1;
    }
}

namespace Xamarin.Forms
{
    public static partial class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        bool started, asleep;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init() before LoadApplication()");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            SendAppLink(Intent);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && asleep)
            {
                asleep = false;
                application.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (application != null && started && !asleep)
            {
                asleep = true;
                application.SendSleep();
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            SendAppLink(intent);
        }

        /// <summary>The pages handle the press first (popping a page or a modal page); otherwise the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!TextScreen.SendBackButtonPressed())
                base.OnBackPressed();
        }

        void SendAppLink(Intent intent)
        {
            if (application != null && intent?.Action == Intent.ActionView && intent.Data != null &&
                System.Uri.TryCreate(intent.DataString, UriKind.Absolute, out var uri))
                application.SendOnAppLinkRequestReceived(uri);
        }

        internal override global::Android.Views.View FindFocusedView()
        {
            var focused = Descendants(TextScreen.CurrentPage).OfType<VisualElement>().FirstOrDefault(e => e.IsFocused);
            return focused == null ? null : new global::Android.Views.View(focused.Unfocus);
        }

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            if (element == null)
                yield break;
            yield return element;
            foreach (var child in element.LogicalChildren.ToList())
                foreach (var descendant in Descendants(child))
                    yield return descendant;
        }
    }
}

// Stand-in for Mono.Android's Android.OS (Bundle, Build.VERSION, IBinder), Android.Runtime, Android.Manifest,
// Android.Net.Uri, Android.Views (the focused view and the soft keyboard) and Android.Media (the notification sound,
// "played" as a line on the host's console). The device reports API 33 (Android 13) unless the host sets another level.
using System;
using Cydarex.Stubs;

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle { }

    public interface IBinder { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Xamarin.Android copies the ids of library resources into the app's Resource class here; the app's
        /// ids come straight from aapt and no library brings resources, so there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public string Scheme => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.Scheme : null;

        public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.Host : null;

        public override string ToString() => text;
    }
}

namespace Android.Views
{
    /// <summary>A native view: the renderer of the Xamarin.Forms element that has the focus.</summary>
    public class View
    {
        readonly Action clearFocus;

        internal View(Action clearFocus) { this.clearFocus = clearFocus; }

        public Android.OS.IBinder WindowToken { get; } = new Window();

        public void ClearFocus() => clearFocus();

        sealed class Window : Android.OS.IBinder { }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager
    {
        /// <summary>The soft keyboard is up while a view of that window has the focus; true when it was up.</summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" +
            (type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone"));

        public static Ringtone GetRingtone(Android.Content.Context context, Android.Net.Uri uri) =>
            context == null || uri == null ? null : new Ringtone();
    }

    public class Ringtone
    {
        public void Play() => StandInConsole.Print("Ringtone");
    }
}

// Stand-in for the Android entry points of other packages: Xamarin.Essentials.Platform (Init, OnResume,
// OnRequestPermissionsResult), Rg.Plugins.Popup's Popup.Init(Activity) and Stormlion.ImageCropper.Droid.Platform.
// The Essentials stand-in asks no permission and starts no other activity, and the ImageCropper stand-in crops in
// the app's own process, so no answer ever waits for these calls; Init keeps the activity as the packages do.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        public static void OnResume() { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Rg.Plugins.Popup
{
    public static partial class Popup
    {
        public static Activity Activity { get; private set; }

        public static void Init(Activity activity) => Activity = activity;
    }
}

namespace Stormlion.ImageCropper.Droid
{
    public static class Platform
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;

        public static void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }
}

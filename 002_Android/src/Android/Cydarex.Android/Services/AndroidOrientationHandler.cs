/*
 * Locks the current Android activity to landscape or portrait and records the choice in
 * IsPortrait.
 */
using Android.Content.PM;
using Cydarex.Services;

namespace Cydarex.Droid.Services
{
    public class AndroidOrientationHandler : IOrientationHandler
    {
        public bool IsPortrait { get; set; } = true;

        public void ForceLandscape()
        {
            // IsPortrait is set before the activity check, so it records the last request even
            // when there is no current activity and the screen is left as it was.
            IsPortrait = false;
            SetRequestedOrientation(ScreenOrientation.Landscape);
        }

        public void ForcePortrait()
        {
            IsPortrait = true;
            SetRequestedOrientation(ScreenOrientation.Portrait);
        }

        static void SetRequestedOrientation(ScreenOrientation orientation)
        {
            var activity = Xamarin.Essentials.Platform.CurrentActivity;
            if (activity != null)
            {
                activity.RequestedOrientation = orientation;
            }
        }
    }
}

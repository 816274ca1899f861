// Stand-in for Xamarin.Essentials DeviceDisplay: the phone's screen. By default a plain 1080 x 2340 pixel
// phone (density 2.75) held upright; the host or a test sets another with DeviceDisplay.SetMainDisplayInfo
// (e.g. when the app asks to rotate). The app picks its screen-size class from Width/Height.
namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        /// <summary>Pixels.</summary>
        public double Width { get; }

        /// <summary>Pixels.</summary>
        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }

        public override string ToString() => $"{Width}x{Height} density {Density} {Orientation}";
    }

    public static class DeviceDisplay
    {
        static DisplayInfo mainDisplayInfo = new DisplayInfo(1080, 2340, 2.75, DisplayOrientation.Portrait);

        public static DisplayInfo MainDisplayInfo => mainDisplayInfo;

        public static bool KeepScreenOn { get; set; }

        /// <summary>Host/tests: the screen changes (another phone, or turned on its side).</summary>
        public static void SetMainDisplayInfo(DisplayInfo displayInfo) => mainDisplayInfo = displayInfo;
    }
}

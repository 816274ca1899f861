// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the iOS page configuration the app's styles set (UseSafeArea);
// an attached property with no effect here.
namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);

        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);

        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
    }
}

// Stand-in for Xamarin.CommunityToolkit (Xamarin.CommunityToolkit.Helpers): XCT.Init(), which the app's
// XCTInitCaller calls so the toolkit's assembly is kept; nothing needs initialising here.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

/*
 * Exposes a single call that runs the Xamarin Community Toolkit's XCT.Init for callers in this
 * assembly.
 */
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
#pragma warning disable CC0022 // Should implement interface
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
#pragma warning restore CC0022 // Should implement interface
}

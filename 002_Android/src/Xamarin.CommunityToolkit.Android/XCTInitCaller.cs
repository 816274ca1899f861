using System.Diagnostics.CodeAnalysis;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    // This class is intentionally internal to avoid exposing it in the public API. It is still discoverable
    // by the system via introspection. This class is a workaround for a .NET runtime issue:
    // https://github.com/dotnet/runtime/issues/46996. Making this class internal avoids issues with the .NET IL
    // trimmer since the it can still discover the class via introspection and will not attempt to remove it.
    [SuppressMessage("", "CA1812")]
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Reached through introspection rather than direct calls, so renaming it or changing its
        /// signature raises no compile error.
        /// </summary>
        public void CallInit() => XCT.Init();
    }
}

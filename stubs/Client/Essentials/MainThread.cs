// Stand-in for Xamarin.Essentials MainThread: Android's main thread is the host's UI thread
// (Cydarex.Stubs.UiThread); until the host starts it, work runs at once on the caller's thread.
using System;
using System.Threading.Tasks;
using Cydarex.Stubs;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => UiThread.InvokeAsync(funcTask);
    }
}

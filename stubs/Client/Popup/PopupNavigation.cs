// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Services and Rg.Plugins.Popup.Popup): the popup stack. Pushing a
// popup shows it above everything (the page below keeps its state and gets no Disappearing) and raises the popup's
// Appearing; popping raises its Disappearing. The text screen shows the top popup (TextScreen.PopupStack), and the
// back button goes to the top popup first (Popup.SendBackPressed). All work runs on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.Stubs;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        /// <summary>The open popups, bottom to top.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        sealed class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public PopupStackNavigation()
            {
                TextScreen.PopupStack = () => PopupStack;
            }

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (stack) return stack.ToList(); }
            }

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));
                UiThread.Invoke(() =>
                {
                    lock (stack)
                    {
                        if (stack.Contains(page))
                            throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                        stack.Add(page);
                    }
                    // Resources, implicit styles and dynamic resources resolve through the application, as on the phone.
                    page.Parent = Application.Current;
                    page.SendAppearing();
                });
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                var top = PopupStack.LastOrDefault() ?? throw new InvalidOperationException("No Page in PopupStack");
                return RemovePageAsync(top, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                var pages = PopupStack;
                if (pages.Count == 0)
                    throw new InvalidOperationException("No Page in PopupStack");
                foreach (var page in pages.Reverse())
                    await RemovePageAsync(page, animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));
                UiThread.Invoke(() =>
                {
                    lock (stack)
                    {
                        if (!stack.Remove(page))
                            throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                    }
                    page.SendDisappearing();
                    page.Parent = null;
                });
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static partial class Popup
    {
        /// <summary>Android's back button (MainActivity.OnBackPressed): with a popup open, the top popup is asked
        /// (OnBackButtonPressed) and popped unless it handled the press, and true is returned; otherwise the handler
        /// (the activity's own back handling) runs and false is returned.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var handledByPopup = UiThread.Invoke(() =>
            {
                var top = Services.PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (top == null)
                    return false;
                if (!top.SendBackButtonPressed())
                    Services.PopupNavigation.Instance.PopAsync();
                return true;
            });
            if (!handledByPopup)
                backPressedHandler?.Invoke();
            return handledByPopup;
        }
    }
}

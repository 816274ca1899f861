/*
 * Hides the soft keyboard for the view that has focus in the activity given to Init, then clears
 * that focus.
 */
using Android.Content;
using Android.Views.InputMethods;
using Cydarex.Services;

namespace Cydarex.Droid.Services
{
    public class KeyboardHelperDroid : IKeyboardHelper
    {
        MainActivity _activity;

        public void Init(MainActivity activity)
        {
            _activity = activity;
        }

        public void HideKeyboard()
        {
            // Before Init is called, or when nothing has focus, the call does nothing.
            var currentFocus = _activity?.CurrentFocus;
            if (currentFocus == null)
            {
                return;
            }

            var inputMethodManager = _activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
            inputMethodManager?.HideSoftInputFromWindow(currentFocus.WindowToken, HideSoftInputFlags.None);
            currentFocus.ClearFocus();
        }
    }
}

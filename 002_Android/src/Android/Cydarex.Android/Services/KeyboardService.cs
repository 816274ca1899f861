using System;
using Cydarex.Services;

namespace Cydarex.Droid.Services
{
    /// <summary>
    /// On Android the window resizes for the soft keyboard, so pages need no lift: the events are for the iOS pages
    /// </summary>
    public class KeyboardService : IKeyboardService
    {
        public event EventHandler KeyboardIsShown;
        public event EventHandler KeyboardIsHidden;

        public float Height { get; set; }
    }
}

/*
 * Raises keyboard shown and hidden events; holds a settable keyboard height.
 */
using System;

namespace Cydarex.Services
{
    public interface IKeyboardService
    {
        event EventHandler KeyboardIsShown;
        event EventHandler KeyboardIsHidden;

        float Height { get; set; }
    }
}

using System;

namespace Cydarex.Effects
{
    /// <summary>
    /// One touch reported by a touch-tracking effect: which finger, what happened and whether it still touches the view.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
    }
}

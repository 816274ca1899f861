using System;
using Cydarex.Enums;

namespace Cydarex.Effects
{
    /// <summary>
    /// One touch reported by a touch-tracking effect: which finger, what happened and whether it still touches the view.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, bool isInContact)
        {
            Id = id;
            Type = type;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        public bool IsInContact { get; }
    }
}

/*
 * Touch event phases, from entering and pressing to release, exit or cancellation.
 */
namespace Cydarex.Enums
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}

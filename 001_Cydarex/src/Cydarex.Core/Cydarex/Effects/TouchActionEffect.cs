/*
 * Declares the handler signature for touch events carrying TouchActionEventArgs.
 */
namespace Cydarex.Effects
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}

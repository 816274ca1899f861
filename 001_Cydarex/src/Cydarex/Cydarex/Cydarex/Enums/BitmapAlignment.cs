/*
 * Alignment choices along one axis: Start, Center or End.
 */
namespace Cydarex.Enums
{
    public enum BitmapAlignment
    {
        Start,
        Center,
        End
    }
}

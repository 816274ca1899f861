namespace Cydarex.Models.Enums
{
    /// <summary>
    /// Number of empty placeholder items added below a list so that its last items can scroll into full view.
    /// </summary>
    public enum ItemPlaceholder
    {
        TwoLines = 2,
        TwoAndaHalfLine = 3
    }
}

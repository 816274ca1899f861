namespace Cydarex.Enums
{
    /// <summary>
    /// Numbering starts at 1, so an unset ScreenSize (0) matches none of these members.
    /// </summary>
    public enum ScreenSize
    {
        /// <summary>
        /// Used as small ui design, when screen is less than 5.65 Inch
        /// </summary>
        Small = 1, 

        /// <summary>
        /// Used as medium ui design, when screen width is between 5.65 to 6.3
        /// </summary>
        Medium, 

        /// <summary>
        /// Used as large ui design, when screen width is between 6.3 to 7.1
        /// </summary>
        Large, 

        /// <summary>
        /// Used when screen resolution in inch is more than 7.1 or tablets etc.
        /// </summary>
        ExtraLarge,
    }
}

namespace Cydarex.Infrastructure.EntryDefinitions
{
    /// <summary>
    /// Defines method signature for containers facilitating culturally formatted inputs.
    /// </summary>
    public interface ICultureValueFormatting
    {
        /// <summary>
        ///  Returns the culture formatted value of the input string
        /// </summary>
        /// <param name="inputValue">the input string value</param>
        string GetCultureFormattedValue(string inputValue);
    }
}

using Cydarex.Enums;
using Cydarex.Models.ItemModels;

namespace Cydarex.Infrastructure.EntryDefinitions
{
    /// <summary>
    /// Rules for one kind of sales entry input: how its text is stripped to a number and how it is
    /// validated.
    /// </summary>
    public interface IEntryDefinition
    {
        int Id { get; }

        /// <summary>
        /// EntryTypes numbering starts at 1, so an unset value (0) matches no member.
        /// </summary>
        EntryTypes EntryType { get; }

        string EntryTypeName { get; }

        bool IsSaleAmountType { get; }

        /// <summary>
        ///  Returns only the numeric value in the input string
        /// </summary>
        /// <param name="inputValue">the input string value</param>
        string GetUnformattedValue(string inputValue);

        /// <summary>
        /// return non empty string as error message if validation failed for entry input type value
        /// </summary>
        /// <param name="entry"></param>
        string ValidateEntry(EntryInputItemData entry);
    }
}

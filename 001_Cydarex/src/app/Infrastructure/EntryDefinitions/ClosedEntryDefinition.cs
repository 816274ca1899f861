/*
 * Describes the closed entry type, which carries no amount: unformatting only lower-cases the
 * value using the current culture, and validation accepts every entry by returning an empty
 * message.
 */
using Cydarex.Enums;
using Cydarex.Infrastructure.EntryDefinitions.Extensions;
using Cydarex.Models.ItemModels;

namespace Cydarex.Infrastructure.EntryDefinitions
{
    public class ClosedEntryDefinition: IEntryDefinition
    {
        public int Id => (int)EntryType;
        public EntryTypes EntryType => EntryTypes.Closed;
        public string EntryTypeName => "Closed";
        public bool IsSaleAmountType => false;
        public string GetUnformattedValue(string inputValue) => inputValue.ToLower();
        public string ValidateEntry(EntryInputItemData entry) => string.Empty;
    }
}

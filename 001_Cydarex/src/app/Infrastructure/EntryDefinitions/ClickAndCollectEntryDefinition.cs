/*
 * Describes the click-and-collect entry type, a count that is not a sale amount. Its text is
 * unformatted for storage, checked to be a whole number unless the entry is closed, and given
 * culture-specific grouping for display.
 */
using Cydarex.Enums;
using Cydarex.Extensions;
using Cydarex.Infrastructure.EntryDefinitions.Extensions;
using Cydarex.Models.ItemModels;
using Cydarex.Constants;

namespace Cydarex.Infrastructure.EntryDefinitions
{
    public class ClickAndCollectEntryDefinition: IEntryDefinition, ICultureValueFormatting
    {
        public int Id => (int)EntryType;
        public EntryTypes EntryType => EntryTypes.ClickAndCollect;
        public string EntryTypeName => "Click and Collect";
        public bool IsSaleAmountType => false;
        public string GetUnformattedValue(string inputValue) => ExtensionMethodHelpers.UnformattedAmount(inputValue);
        public string ValidateEntry(EntryInputItemData entry)
        {
            var errorMessage = string.Empty;
            var value = entry?.Value;
            // Closed and blank entries pass. Otherwise the unformatted text must parse as a 32-bit
            // int, so 3000000000, which is above Int32.MaxValue, gets the invalid-amount message.
            if(!entry.IsClosed && !string.IsNullOrWhiteSpace(value) && !int.TryParse(value.UnformattedAmount(), out _))
            {
                errorMessage = ErrorMessageConstants.MessageEntryInvalidAmount;
            }
            return errorMessage;
        }
        
        public string GetCultureFormattedValue(string inputValue)
        {            
            // The raw input is parsed, not its unformatted form, using default integer rules, so
            // text that already has a group separator, such as "1,234", comes back unchanged.
            if(int.TryParse(inputValue, out var input))
            {
                return ExtensionMethodHelpers.CultureFormattedAmount(input);
            }
            return inputValue;            
        }
    }
}

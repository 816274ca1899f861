/*
 * Describes the gross-sales entry type, a sale amount. When the entry is open, the amount must be
 * present, numeric and no more than a fixed limit. Values are unformatted for storage and shown
 * with culture-specific formatting.
 */
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Extensions;
using Cydarex.Infrastructure.EntryDefinitions.Extensions;
using Cydarex.Models.ItemModels;

namespace Cydarex.Infrastructure.EntryDefinitions
{
    public class GrossSaleEntryDefinition : IEntryDefinition, ICultureValueFormatting
	{
		/// <summary>
		/// The parsed amount may be at most 500,000,000: exactly 500000000 passes, and negative
		/// amounts are not checked.
		/// </summary>
		private static readonly decimal SALE_AMOUNT_LIMIT = 500000000m;
		public int Id => (int)EntryType;
        public EntryTypes EntryType => EntryTypes.GrossSales;
        public string EntryTypeName => "Gross Sales";
        public bool IsSaleAmountType => true;
        public string GetUnformattedValue(string inputValue) => ExtensionMethodHelpers.UnformattedAmount(inputValue);
        public string ValidateEntry(EntryInputItemData entry)
        {
            var errorMessage = string.Empty;
            var value = entry?.Value;
            
            // A closed entry skips every check, including the required-value check, so a blank
            // closed entry is valid.
            if (entry.IsClosed)
            {
                return errorMessage;
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                return ErrorMessageConstants.MessageEntryRequired;
            }

            if (decimal.TryParse(value.UnformattedAmount(), out var amount))
            {
                if (amount > SALE_AMOUNT_LIMIT)
                {
                    errorMessage = string.Format(ErrorMessageConstants.MessageSaleAmountLimitExceededFormat, SALE_AMOUNT_LIMIT.CultureFormattedAmount() );
                }
            }
            else
            {
                errorMessage = ErrorMessageConstants.MessageEntryInvalidAmount;
            }
            return errorMessage;
        }
        
        public string GetCultureFormattedValue(string inputValue)
        {            
            // decimal.TryParse accepts group separators and a decimal point in the current
            // culture, so already formatted text parses again; any other text is returned as
            // given.
            if(decimal.TryParse(inputValue, out var input))
            {
                return ExtensionMethodHelpers.CultureFormattedAmount(input);
            }
            return inputValue;            
        }
    }
}

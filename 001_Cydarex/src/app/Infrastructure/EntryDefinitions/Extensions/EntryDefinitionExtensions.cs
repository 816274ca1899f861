using System.Globalization;
using System.Linq;
using Cydarex.Enums;
using Cydarex.Models;
using Cydarex.Utitlities;

namespace Cydarex.Infrastructure.EntryDefinitions.Extensions
{
    /// <summary>
    /// Links an entry (one value of the values grid) to the definition of its entry type.
    /// </summary>
    public static class EntryDefinitionExtensions
    {
        public static bool IsEntryOfType(this EntryEntity entry, EntryTypes entryType)
        {
            return entry != null && entry.Type == (int)entryType;
        }

        public static bool IsSaleAmountEntry(this EntryEntity entry)
        {
            return entry != null && HelperMethodsUtil.GetEntryIdsForSaleAmount().Contains(entry.Type);
        }

        /// <summary>
        /// The entry's value as a number, read through its entry definition (formatting removed).
        /// </summary>
        public static bool TryGetAmount(this EntryEntity entry, out decimal amount)
        {
            amount = decimal.Zero;
            if (entry == null || string.IsNullOrWhiteSpace(entry.Value))
            {
                return false;
            }

            var unformattedValue = HelperMethodsUtil.GetUnformattedValue(entry.Value, entry.Type);
            return decimal.TryParse(unformattedValue, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
        }
    }
}

/*
 * Sets an entry's validation text by finding the entry definition whose type matches the entry's
 * numeric type and letting that definition check the entry.
 */
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Infrastructure.EntryDefinitions;
using Cydarex.Models.ItemModels;
using System.Linq;

namespace Cydarex.Services
{
    public class DataValidator : IDataValidator
    {
        /// <summary>
        /// Only definitions that implement the tolerance interface produce text here. For any other
        /// type, or when no definition matches, the text is reset to empty.
        /// </summary>
        public void ValidateOnToleranceCheck(bool isOutOfTolerance, EntryInputItemData entryInput)
        {
            var validationText = string.Empty;
            var entryType = (EntryTypes)entryInput.Type;
            var entryDefition = EntryTypeDefinitionConstants.EntryDefinitions.FirstOrDefault(f => f.EntryType == entryType);

            if (entryDefition is IEntryDefinitionValidatingOnTolerance toleranceDefinition)
            {
                validationText = toleranceDefinition.ValidateEntry(isOutOfTolerance, entryInput);
            }

            entryInput.ValidationText = validationText;
        }

        public void ValidateEntry(EntryInputItemData entryInput)
        {
            var entryType = (EntryTypes)entryInput.Type;
            var entryDefition = EntryTypeDefinitionConstants.EntryDefinitions.FirstOrDefault(f => f.EntryType == entryType);
            // The message returned by the matching definition replaces any earlier validation
            // text.
            var validationText = entryDefition.ValidateEntry(entryInput);

            entryInput.ValidationText = validationText;
        }
    }
}

/*
 * Contract for validating an entry when its out-of-tolerance state is also known.
 */
using Cydarex.Models.ItemModels;

namespace Cydarex.Infrastructure.EntryDefinitions
{
    public interface IEntryDefinitionValidatingOnTolerance
    {
        string ValidateEntry(bool isOutOfTolerance, EntryInputItemData entry);
    }
}

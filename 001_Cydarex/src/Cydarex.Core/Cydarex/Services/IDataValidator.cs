/*
 * Contract for validating an entry input, alone or with an out-of-tolerance flag.
 */
using Cydarex.Models.ItemModels;

namespace Cydarex.Services
{
    public interface IDataValidator
    {
        void ValidateEntry(EntryInputItemData entry);

        void ValidateOnToleranceCheck(bool isOutOfTolerance, EntryInputItemData entryInput);
       
    }
}

/*
 * Day entry states: entered, missing, non-participatory, or closed.
 */
namespace Cydarex.Enums
{
    public enum HistoryItemDayEntryStatus
    {
        HasEntry,
        Missing,
        NonParticipatory,
        Closed
    }
}

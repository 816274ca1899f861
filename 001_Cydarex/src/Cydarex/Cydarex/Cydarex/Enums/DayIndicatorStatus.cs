/*
 * Three statuses; Empty and Missing alias EmptyAmount, Incompleted aliases HasIssue.
 */
namespace Cydarex.Enums
{
    public enum DayIndicatorStatus
    {
        EmptyAmount,
        Completed,
        HasIssue,
        Empty = EmptyAmount,
        Missing = EmptyAmount,
        Incompleted = HasIssue
    }
}

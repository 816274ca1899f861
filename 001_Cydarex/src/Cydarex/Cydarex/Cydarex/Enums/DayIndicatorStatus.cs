namespace Cydarex.Enums
{
    public enum DayIndicatorStatus
    {
        EmptyAmount,
        Completed,
        HasIssue
    }
}

/*
 * Holds the state names a week entry can take, each a public static string field whose value
 * matches its own name.
 */
namespace Cydarex.Constants
{
    public static class WeekEntryStates
    {
        public static string New = "New";
        public static string ForReview = "ForReview";
        public static string Submitted = "Submitted";
        public static string Completed = "Completed";
    }
}

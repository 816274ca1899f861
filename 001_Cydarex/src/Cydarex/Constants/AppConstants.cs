using System.Collections.Generic;

namespace Cydarex.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// Reasons offered for a sale amount outside the expected tolerance; the chosen one becomes the comment
        /// (so only letters, digits, spaces and / ' . , are used, as the comment validation allows).
        /// </summary>
        public static readonly IEnumerable<string> OutOfToleranceReasonOptions = new[]
        {
            "Promotion or sale event",
            "Centre event",
            "Reduced opening hours",
            "Refurbishment works",
            "Stock shortage",
            "Staff shortage",
            "Bad weather",
            "Other"
        };
    }
}

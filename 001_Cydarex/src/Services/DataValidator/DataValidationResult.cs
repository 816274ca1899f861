/*
 * Holds the messages of a validation. Errors starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace Cydarex.Services
{
    public class DataValidationResult
    {
        public IEnumerable<string> Errors { get; set; } = new List<string>();
    }
}

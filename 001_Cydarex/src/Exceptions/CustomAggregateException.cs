using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydarex.Exceptions
{
    /// <summary>
    /// Summary of several failed tasks run together (e.g. one sales value submitted per entry type).
    /// </summary>
    public class CustomAggregateException : Exception
    {
        public CustomAggregateException(IEnumerable<string> messages)
            : base(string.Join(Environment.NewLine, messages ?? Enumerable.Empty<string>()))
        {
            Messages = messages?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// One message per failed task.
        /// </summary>
        public IEnumerable<string> Messages { get; }
    }
}

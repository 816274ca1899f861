using System;

namespace Cydarex.Exceptions
{
    /// <summary>
    /// A failed GraphQL request (transport error or the first error of the response); Polly retries it.
    /// </summary>
    public class GraphQLClientException : Exception
    {
        public GraphQLClientException(string message) : base(message)
        {
        }
    }
}

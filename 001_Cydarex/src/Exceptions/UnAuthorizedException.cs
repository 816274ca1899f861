using System;

namespace Cydarex.Exceptions
{
    /// <summary>
    /// Thrown when a backend refuses the user's token (HTTP 401) or the token cannot be refreshed: the user must sign in again.
    /// </summary>
    public class UnAuthorizedException : Exception
    {
        public UnAuthorizedException() : base("Unauthorized")
        {
        }

        public UnAuthorizedException(string message) : base(message)
        {
        }
    }
}

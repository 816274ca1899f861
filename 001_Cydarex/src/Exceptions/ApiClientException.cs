using System;

namespace Cydarex.Exceptions
{
    /// <summary>
    /// A failed REST / identity-provider call whose message can be shown to the user; Polly retries it.
    /// </summary>
    public class ApiClientException : Exception
    {
        public ApiClientException(string message) : base(message)
        {
        }
    }
}

using System;

namespace Cydarex.Exceptions
{
    /// <summary>
    /// A POST request succeeded at HTTP level but its body reported that the server did not apply it.
    /// </summary>
    public class PostRequestException : Exception
    {
        public PostRequestException() : base("The request was not accepted by the server.")
        {
        }
    }
}

using System;

namespace Cydarex.Exceptions
{
    /// <summary>
    /// The retailer's sales collection type is not supported by the screen that was asked for.
    /// </summary>
    public class InvalidCollectionTypeException : Exception
    {
        public InvalidCollectionTypeException() : base("The retailer's sales collection type is not supported.")
        {
        }
    }
}

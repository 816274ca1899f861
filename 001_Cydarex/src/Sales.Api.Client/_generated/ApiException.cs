using System;

namespace Sales.Api.Client._generated
{
    /// <summary>
    /// The Sales API answered with a status other than 2xx (or with a body that could not be read).
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }

        /// <summary>
        /// The HTTP status code of the answer.
        /// </summary>
        public int StatusCode { get; }

        /// <summary>
        /// The body of the answer (JSON such as {"message":"..."} for errors).
        /// </summary>
        public string Response { get; }

        public override string ToString()
        {
            return $"HTTP Response: {StatusCode}{Environment.NewLine}{Response}{Environment.NewLine}{base.ToString()}";
        }
    }
}

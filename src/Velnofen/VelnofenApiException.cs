/*
 * Exception carrying an optional HTTP status, parsed problem details and the raw response body;
 * the constructor stores the rawContent argument as RawBody.
 */
using System;

namespace IntegrationClients.Velnofen
{
    public class VelnofenApiException : Exception
    {
        public int? StatusCode { get; private set; }
        public VelnofenProblemDetails Problem { get; private set; }
        public string RawBody { get; private set; }

        public VelnofenApiException(string message, int? statusCode = null, VelnofenProblemDetails problem = null,
            string rawContent = null, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Problem = problem;
            RawBody = rawContent;
        }
    }
}

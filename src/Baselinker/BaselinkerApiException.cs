/*
 * Represents a failed Baselinker call as an exception whose message joins the method name, error
 * code and error message, and keeps each part, the HTTP status and the raw body as properties.
 */
namespace IntegrationClients.Baselinker
{
    using System;

    public class BaselinkerApiException : Exception
    {
        /// <summary>
        /// Empty parts are left out of the message: method "getOrders", code "E1" and empty message
        /// give "Baselinker getOrders -&gt; E1".
        /// </summary>
        public BaselinkerApiException(string method, string errorCode, string errorMessage, int? httpStatus, string body)
            : base("Baselinker " + method + (string.IsNullOrEmpty(errorCode) ? "" : " -> " + errorCode)
                   + (string.IsNullOrEmpty(errorMessage) ? "" : ": " + errorMessage))
        {
            Method = method;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            HttpStatus = httpStatus;
            Body = body;
        }

        public string Method { get; }
        public string ErrorCode { get; }
        public string ErrorMessage { get; }
        public int? HttpStatus { get; }
        public string Body { get; }
    }
}

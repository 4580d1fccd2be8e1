/*
 * Carries one Baselinker call's outcome: the parsed JSON body, a success flag, the error code and
 * message, the HTTP status, and the body text kept as MaskedBody.
 */
namespace IntegrationClients.Baselinker
{
    using Newtonsoft.Json.Linq;

    public sealed class BaselinkerResponse
    {
        public JObject Body { get; set; }
        public bool IsSuccess { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public int HttpStatus { get; set; }
        public string MaskedBody { get; set; }
    }
}

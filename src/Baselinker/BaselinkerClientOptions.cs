/*
 * Holds settings for the Baselinker client: the endpoint, a rate-limit pause and a retry count.
 */
namespace IntegrationClients.Baselinker
{
    using IntegrationClients.Http;
    using System;

    public class BaselinkerClientOptions : ApiClientOptions
    {
        public string Endpoint { get; set; } = "https://api.baselinker.com/connector.php";
        public TimeSpan RateLimitPause { get; set; } = TimeSpan.FromSeconds(65);
        public int RateLimitRetries { get; set; } = 2;

        public BaselinkerClientOptions()
        {
            // Assigned after the base constructor runs, so these replace any defaults
            // ApiClientOptions sets.
            RequestsPerMinute = 90;
            Burst = 5;
        }
    }
}

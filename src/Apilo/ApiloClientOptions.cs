using System;
using IntegrationClients.Http;

namespace IntegrationClients.Apilo
{
    /// <summary>
    /// Parametry klienta Apilo: adres REST API, poświadczenia aplikacji i ustawienia odświeżania tokenów.
    /// </summary>
    public class ApiloClientOptions : ApiClientOptions
    {
        /// <summary>Wyprzedzenie, z jakim AccessToken jest odświeżany przed wygaśnięciem.</summary>
        public TimeSpan AccessRefreshMargin { get; set; } = TimeSpan.FromDays(1);

        /// <summary>Adres API z poświadczeń klienta, np. <c>https://nazwa.apilo.com/rest/</c>.</summary>
        public string BaseUrl { get; set; }

        /// <summary>Identyfikator aplikacji (Basic Auth w <c>auth/token</c>).</summary>
        public string ClientId { get; set; }

        /// <summary>Sekret aplikacji (Basic Auth w <c>auth/token</c>), maskowany w logach.</summary>
        public string ClientSecret { get; set; }

        /// <summary>Źródło bieżącego czasu UTC; domyślnie <see cref="DateTime.UtcNow"/>.</summary>
        public Func<DateTime> UtcClock { get; set; }

        public ApiloClientOptions()
        {
            // A limit of 130 requests per minute with bursts of up to 5 is applied by the base
            // client.
            RequestsPerMinute = 130;
            Burst = 5;
        }
    }
}

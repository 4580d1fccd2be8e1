using System;
using Newtonsoft.Json;

namespace IntegrationClients.Apilo
{
    /// <summary>Odpowiedź endpointu <c>api/whoami/</c> (weryfikacja konta / test połączenia).</summary>
    public class ApiloWhoAmI
    {
        [JsonProperty("clientId")] public int ClientId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        /// <summary>
        /// Null when Apilo does not return an expiry date for the account.
        /// </summary>
        [JsonProperty("validTo")] public DateTimeOffset? ValidTo { get; set; }
    }

    /// <summary>Koperta odpowiedzi Apilo: <c>{ "totalCount": N, "content": ... }</c>.</summary>
    internal class ApiloContentEnvelope<T>
    {
        /// <summary>
        /// Only Content is used; TotalCount is read but not used for paging.
        /// </summary>
        [JsonProperty("content")] public T Content { get; set; }
        [JsonProperty("totalCount")] public int TotalCount { get; set; }
    }
}

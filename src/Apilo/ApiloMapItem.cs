using Newtonsoft.Json;

namespace IntegrationClients.Apilo
{
    /// <summary>Element słownika Apilo (statusy, płatności, przewoźnicy, platformy, typy dokumentów).</summary>
    public class ApiloMapItem
    {
        [JsonProperty("id")] public int Id { get; set; }
        /// <summary>
        /// Key is a stable name, such as E_INVOICE; Id can differ between accounts.
        /// </summary>
        [JsonProperty("key")] public string Key { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
    }
}

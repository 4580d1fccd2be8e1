using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IntegrationClients.Apilo
{
    /// <summary>Filtr i stronicowanie listy zamówień (<c>api/orders/</c>); parametry zapytania, nie JSON.</summary>
    public class ApiloOrdersQuery
    {
        public string Sort { get; set; }
        public int Limit { get; set; } = ApiloClient.MaxPageSize;
        public int Offset { get; set; }
        public int? Status { get; set; }
        public DateTimeOffset? UpdatedAfter { get; set; }
        public DateTimeOffset? CreatedAfter { get; set; }
        public DateTimeOffset? OrderedAfter { get; set; }

        /// <summary>
        /// Shallow copy, enough because every field is a value or a string; paging moves Offset on
        /// the copy only.
        /// </summary>
        public ApiloOrdersQuery Clone() => (ApiloOrdersQuery)MemberwiseClone();
    }

    /// <summary>Strona zamówień: <c>{ "orders": [...] }</c>.</summary>
    public class ApiloOrdersPage
    {
        [JsonProperty("orders")] public List<ApiloOrder> Orders { get; set; } = new List<ApiloOrder>();
    }

    /// <summary>Zamówienie Apilo; pola bez własnej właściwości zostają w <see cref="Extra"/>.</summary>
    public class ApiloOrder
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>Notatka do zamówienia (<c>api/orders/{id}/note/</c>).</summary>
    public class ApiloOrderNote
    {
        [JsonProperty("type")] public int Type { get; set; }
        [JsonProperty("comment")] public string Comment { get; set; }
    }

    /// <summary>Strona przesyłek zamówienia: <c>{ "list": [...] }</c>.</summary>
    public class ApiloShipmentsPage
    {
        [JsonProperty("list")] public List<ApiloShipment> List { get; set; } = new List<ApiloShipment>();
    }

    public class ApiloShipment
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>Nowa przesyłka; pola podaje wywołujący w <see cref="Extra"/>.</summary>
    public class ApiloCreateShipmentRequest
    {
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; } = new Dictionary<string, JToken>();
    }

    /// <summary>Plik wysłany do <c>api/media/</c>.</summary>
    public class ApiloMedia
    {
        [JsonProperty("uuid")] public string Uuid { get; set; }
    }

    /// <summary>Dokument zamówienia (<c>api/orders/{id}/documents/</c>), np. faktura z plikiem <see cref="Media"/>.</summary>
    public class ApiloDocumentRequest
    {
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("idExternal")] public string IdExternal { get; set; }
        [JsonProperty("currency")] public string Currency { get; set; }
        [JsonProperty("currencyValue")] public decimal CurrencyValue { get; set; }
        [JsonProperty("priceWithoutTax")] public decimal PriceWithoutTax { get; set; }
        [JsonProperty("priceWithTax")] public decimal PriceWithTax { get; set; }
        [JsonProperty("type")] public int Type { get; set; }
        [JsonProperty("media")] public string Media { get; set; }
    }

    public class ApiloOrderDocument
    {
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>Strona produktów magazynu: <c>{ "products": [...] }</c>.</summary>
    public class ApiloProductsPage
    {
        [JsonProperty("products")] public List<ApiloProduct> Products { get; set; } = new List<ApiloProduct>();
    }

    public class ApiloProduct
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>Cenniki magazynu: <c>{ "list": [...] }</c>.</summary>
    public class ApiloPricesPage
    {
        [JsonProperty("list")] public List<ApiloPrice> List { get; set; } = new List<ApiloPrice>();
    }

    public class ApiloPrice
    {
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; }
    }
}

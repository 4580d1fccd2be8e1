namespace IntegrationClients.Velnofen
{
    using Newtonsoft.Json;

    /// <summary>
    /// Velnofen shipment status result
    /// </summary>
    public class VelnofenShipmentStatus
    {
        /// <summary>
        /// Shipment id
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Shippment description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Error message
        /// </summary>
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Shippment tracking number
        /// </summary>
        [JsonProperty("trackingNumber")]
        public string TrackingNumber { get; set; }

        /// <summary>
        /// Shippment tracking url
        /// </summary>
        [JsonProperty("trackingUrl")]
        public string TrackingUrl { get; set; }
    }
}

namespace IntegrationClients.Velnofen
{
    using Newtonsoft.Json;

    /// <summary>
    /// Outgoing shipment update with the same JSON names as the query result, but a narrower field
    /// set. Id is an int here while the query result carries it as a string, so a query result id
    /// has to parse as an integer before it can be sent back. Creation, update, print, count and
    /// key fields are absent and cannot be sent through this type. Every other value stays a
    /// string, including the dates, flags and delivered state, so the caller formats them exactly
    /// as the service expects. Unset string properties serialize as null by default in
    /// Newtonsoft.Json, so an update built from scratch sends nulls for every field it leaves
    /// empty.
    /// </summary>
    public class VelnofenShipmentUpdate
    {
        /// <summary>
        /// Shipment id
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Shipment doc json
        /// </summary>
        [JsonProperty("docJSON")]
        public string DocJson { get; set; }

        /// <summary>
        /// Shipment state
        /// </summary>
        [JsonProperty("shipmentState")]
        public string ShipmentState { get; set; }
        /// <summary>
        /// Shipment order no
        /// </summary>
        [JsonProperty("oNo")]
        public string ONo { get; set; }

        /// <summary>
        /// Shipment package no
        /// </summary>
        [JsonProperty("pNo")]
        public string PNo { get; set; }

        /// <summary>
        /// Country code
        /// </summary>
        [JsonProperty("rCountry")]
        public string RCountry { get; set; }

        /// <summary>
        /// Receiving person name
        /// </summary>
        [JsonProperty("rName")]
        public string RName { get; set; }

        /// <summary>
        /// Used reference no
        /// </summary>
        [JsonProperty("refId")]
        public string RefId { get; set; }

        /// <summary>
        /// Shipment sending person 
        /// </summary>
        [JsonProperty("sNo")]
        public string SNo { get; set; }

        /// <summary>
        /// Shipment sender phone no
        /// </summary>
        [JsonProperty("sPhone")]
        public string SPhone { get; set; }

        /// <summary>
        /// Shipment is to send?
        /// </summary>
        [JsonProperty("toSend")]
        public string ToSend { get; set; }

        /// <summary>
        /// Shipment type. Domestic/ International
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Company name keys that is associated to shipment
        /// </summary>
        [JsonProperty("companyNameKey")]
        public string CompanyNameKey { get; set; }

        /// <summary>
        /// Removed date
        /// </summary>
        [JsonProperty("removedDate")]
        public string RemovedDate { get; set; }

        /// <summary>
        /// Last status check date
        /// </summary>
        [JsonProperty("lastStatusCheck")]
        public string LastStatusCheck { get; set; }

        /// <summary>
        /// Shippment tracking url
        /// </summary>
        [JsonProperty("trackingUrl")]
        public string TrackingUrl { get; set; }

        /// <summary>
        /// Shipment delivered?
        /// </summary>
        [JsonProperty("delivered")]
        public string Delivered { get; set; }

        /// <summary>
        /// Courier services
        /// </summary>
        [JsonProperty("services")]
        public string Services { get; set; }

        /// <summary>
        /// Manifest id
        /// </summary>
        [JsonProperty("manifestId")]
        public string ManifestId { get; set; }

        /// <summary>
        /// Courier state description
        /// </summary>
        [JsonProperty("courierstatedesc")]
        public string CourierStateDesc { get; set; }

        /// <summary>
        /// Courier state description in english
        /// </summary>
        [JsonProperty("encourierstatedesc")]
        public string EnCourierStateDesc { get; set; }

        /// <summary>
        /// First scan date
        /// </summary>
        [JsonProperty("firstscandate")]
        public string FirstScanDate { get; set; }

        /// <summary>
        /// Last scan date
        /// </summary>
        [JsonProperty("lastscandate")]
        public string LastScanDate { get; set; }

        /// <summary>
        /// Claim
        /// </summary>
        [JsonProperty("claim")]
        public string Claim { get; set; }
    }
}

namespace IntegrationClients.Velnofen
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Wrapper for one report recipient; the JSON name "emailadress" is spelled as the service
    /// reads it, so keep it unchanged.
    /// </summary>
    public class VelnofenEmailAddress
    {
        /// <summary>
        /// Customer email address
        /// </summary>
        [JsonProperty("emailadress")]
        public string Email { get; set; }
    }

    /// <summary>
    /// Shipment monitoring report query
    /// feed it with data and get shippment monitoring report
    /// </summary>
    public class VelnofenShipmentMonitoringReportQuery
    {
        /// <summary>
        /// Company name keys
        /// </summary>
        [JsonProperty("copmanyNameKeys")]
        public string CompanyNameKeys { get; set; }
        /// <summary>
        /// Date range start point
        /// </summary>
        [JsonProperty("dateFrom")]
        public DateTime DateFrom { get; set; }

        /// <summary>
        /// Date range end point
        /// </summary>
        [JsonProperty("dateTo")]
        public DateTime DateTo { get; set; }

        /// <summary>
        /// Shippment type
        /// </summary>
        [JsonProperty("shipmentType")]
        public string ShipmentType { get; set; }

        /// <summary>
        /// Statuses of the sspments
        /// </summary>
        [JsonProperty("shipmentStatuses")]
        public List<string> ShipmentStatuses { get; set; }

        /// <summary>
        /// Only late shippments
        /// </summary>
        [JsonProperty("onlylateShipemnts")]
        public bool OnlyLateShipments { get; set; }

        /// <summary>
        /// Email addresses to mail report
        /// </summary>
        [JsonProperty("emailadresses")]
        public List<VelnofenEmailAddress> EmailAddresses { get; set; }

        /// <summary>
        /// Emailing topic
        /// </summary>
        [JsonProperty("emailtopic")]
        public string EmailTopic { get; set; }

        /// <summary>
        /// Emailing text
        /// </summary>
        [JsonProperty("emailtext")]
        public List<string> EmailText { get; set; }
    }
}

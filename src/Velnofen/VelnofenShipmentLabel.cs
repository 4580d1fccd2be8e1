namespace IntegrationClients.Velnofen
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Velnofen shihment label
    /// </summary>
    public class VelnofenShipmentLabel
    {
        /// <summary>
        /// Label document
        /// </summary>
        [JsonProperty("document")]
        public byte[] Document { get; set; }

        /// <summary>
        /// Document name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Receiving date
        /// </summary>
        [JsonProperty("rDate")]
        public DateTime RDate { get; set; }
    }
}

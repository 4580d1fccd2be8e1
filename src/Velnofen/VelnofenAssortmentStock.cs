using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
    /// <summary>
    /// Stock figures for one assortment item in one warehouse, read from the API response, since
    /// each record carries its own warehouse symbol and name. Each JSON name is fixed by
    /// JsonProperty, so C# members can be renamed without changing what is read. All quantities,
    /// weights, dimensions and volumes are float. They can hold fractional amounts, but only about
    /// seven significant digits survive, so very large totals lose their low digits. These members
    /// are not nullable. A number missing from the response reads as 0 and a missing tracking flag
    /// as false, so an absent value cannot be told apart from a real zero or false. The tracked*
    /// flags only report which features the item is tracked by; this type holds none of the tracked
    /// values themselves. By default Newtonsoft.Json ignores JSON fields that have no matching
    /// member here.
    /// </summary>
    public class VelnofenAssortmentStock
    {
        /// <summary>
        /// Assortment item type
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Assortment name
        /// </summary>
        [JsonProperty(PropertyName = "assortmentName")]
        public string AssortmentName { get; set; }

        /// <summary>
        /// Assortment symbol
        /// </summary>
        [JsonProperty(PropertyName = "assortmentSymbol")]
        public string AssortmentSymbol { get; set; }

        /// <summary>
        /// Assortment group name
        /// </summary>
        [JsonProperty(PropertyName = "assortmentGroupName")]
        public string AssortmentGroupName { get; set; }

        /// <summary>
        /// Assortment unit
        /// </summary>
        [JsonProperty(PropertyName = "unitName")]
        public string UnitName { get; set; }

        /// <summary>
        /// Total quantity
        /// </summary>
        [JsonProperty(PropertyName = "totalQuantity")]
        public float TotalQuantity { get; set; }

        /// <summary>
        /// The number of blocked items
        /// </summary>
        [JsonProperty(PropertyName = "blockedQuantity")]
        public float BlockedQuantity { get; set; }

        /// <summary>
        /// Quantity available in stock
        /// </summary>
        [JsonProperty(PropertyName = "availableStockQuantity")]
        public float AvailableStockQuantity { get; set; }

        /// <summary>
        /// Quantity available for shipping confirmation
        /// </summary>
        [JsonProperty(PropertyName = "availableDespatchQuantity")]
        public float AvailableDespatchQuantity { get; set; }

        /// <summary>
        /// Quantity reserved
        /// </summary>
        [JsonProperty(PropertyName = "reservationQuantity")]
        public float ReservationQuantity { get; set; }

        /// <summary>
        /// Gross weight of total assortment quantity
        /// </summary>
        [JsonProperty(PropertyName = "totalWeight")]
        public float TotalWeight { get; set; }

        /// <summary>
        /// Length
        /// </summary>
        [JsonProperty(PropertyName = "length")]
        public float Length { get; set; }

        /// <summary>
        /// Width
        /// </summary>
        [JsonProperty(PropertyName = "width")]
        public float Width { get; set; }

        /// <summary>
        /// Height
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public float Height { get; set; }

        /// <summary>
        /// Total volume
        /// </summary>
        [JsonProperty(PropertyName = "totalVolume")]
        public float TotalVolume { get; set; }

        /// <summary>
        /// Warehouse symbol
        /// </summary>
        [JsonProperty(PropertyName = "warehouseSymbol")]
        public string WarehouseSymbol { get; set; }

        /// <summary>
        /// Barcode
        /// </summary>
        [JsonProperty(PropertyName = "barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// Warehouse name
        /// </summary>
        [JsonProperty(PropertyName = "warehouseName")]
        public string WarehouseName { get; set; }

        /// <summary>
        /// Assortment's owner code
        /// </summary>
        [JsonProperty(PropertyName = "assortmentOwnerCode")]
        public string AssortmentOwnerCode { get; set; }

        /// <summary>
        /// Assortment's owner name
        /// </summary>
        [JsonProperty(PropertyName = "assortmentOwnerName")]
        public string AssortmentOwnerName { get; set; }

        /// <summary>
        /// Tracked serial mark
        /// </summary>
        [JsonProperty(PropertyName = "trackedSerial")]
        public bool TrackedSerial { get; set; }

        /// <summary>
        /// Tracked lot mark
        /// </summary>
        [JsonProperty(PropertyName = "trackedLot")]
        public bool TrackedLot { get; set; }

        /// <summary>
        /// Tracked expiration date mark
        /// </summary>
        [JsonProperty(PropertyName = "trackedExpirationDate")]
        public bool TrackedExpirationDate { get; set; }

        /// <summary>
        /// Tracked imei1 mark
        /// </summary>
        [JsonProperty(PropertyName = "trackedImei1")]
        public bool TrackedImei1 { get; set; }

        /// <summary>
        /// Tracked imei2 mark
        /// </summary>
        [JsonProperty(PropertyName = "trackedImei2")]
        public bool TrackedImei2 { get; set; }
    }
}

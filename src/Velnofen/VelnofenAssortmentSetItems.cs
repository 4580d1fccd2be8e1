using System.Collections.Generic;
using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
    /// <summary>
    /// One component of a set and how much of it the set contains. ItemQuantity is a double, unlike
    /// the float quantities in the stock record, so convert explicitly when comparing or combining
    /// them. A missing quantity reads as 0.
    /// </summary>
    public class VelnofenSetItem
    {
        /// <summary>
        /// Concrete item id in the set
        /// </summary>
        [JsonProperty(PropertyName = "itemId")]
        public int ItemId { get; set; }

        /// <summary>
        /// Concrete item symbol in the set
        /// </summary>
        [JsonProperty(PropertyName = "itemSymbol")]
        public string ItemSymbol { get; set; }

        /// <summary>
        /// Concrete item name in the set
        /// </summary>
        [JsonProperty(PropertyName = "itemName")]
        public string ItemName { get; set; }

        /// <summary>
        /// Concrete item quantity in the set
        /// </summary>
        [JsonProperty(PropertyName = "itemQuantity")]
        public double ItemQuantity { get; set; }
    }

    /// <summary>
    /// Response describing one assortment set and its components. Check ResultState and
    /// FailureReason before using the rest; FailureReason is filled only when the operation ended
    /// with errors. SetItems is null when the field is absent from the JSON, so guard against null
    /// before iterating.
    /// </summary>
    public class VelnofenAssortmentSetItems
    {
        /// <summary>
        /// Result state of the operation.
        /// </summary>
        [JsonProperty(PropertyName = "resultState")]
        public int ResultState { get; set; }

        /// <summary>
        /// Failure reason if it has been finished with errors
        /// </summary>
        [JsonProperty(PropertyName = "failureReason")]
        public string FailureReason { get; set; }

        /// <summary>
        /// Assortment set id
        /// </summary>
        [JsonProperty(PropertyName = "assortmentSetId")]
        public int AssortmentSetId { get; set; }

        /// <summary>
        /// Assortment set symbol
        /// </summary>
        [JsonProperty(PropertyName = "assortmentSetSymbol")]
        public string AssortmentSetSymbol { get; set; }

        /// <summary>
        /// Assortment set external id
        /// </summary>
        [JsonProperty(PropertyName = "assortmentSetExternalId")]
        public string AssortmentSetExternalId { get; set; }

        /// <summary>
        /// Concrete items collection in the set
        /// </summary>
        [JsonProperty(PropertyName = "setItems")]
        public List<VelnofenSetItem> SetItems { get; set; }
    }
}

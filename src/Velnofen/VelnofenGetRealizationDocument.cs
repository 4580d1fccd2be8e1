using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
    /// <summary>
    /// Velnofen realization detail line
    /// </summary>
    public class VelnofenRealizationDetailLine
    {
        /// <summary>
        /// Gets or sets Lot number
        /// </summary>
        [JsonProperty(PropertyName = "lotNumber")]
        public string LotNumber { get; set; }

        /// <summary>
        /// Gets or sets Serial number
        /// </summary>
        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets Imei 1 number
        /// </summary>
        [JsonProperty(PropertyName = "imei1Number")]
        public string Imei1Number { get; set; }

        /// <summary>
        /// Gets or sets Imei 2 number
        /// </summary>
        [JsonProperty(PropertyName = "imei2Number")]
        public string Imei2Number { get; set; }

        /// <summary>
        /// Gets or sets Expiration date
        /// </summary>
        [JsonProperty(PropertyName = "expirationDate")]
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets Quantity
        /// </summary>
        [JsonProperty(PropertyName = "quantity")]
        public string Quantity { get; set; }
    }

    /// <summary>
    /// Velnofen realization detail
    /// </summary>
    public class VelnofenRealizationDetail
    {
        /// <summary>
        /// Gets or sets Position id
        /// </summary>
        [JsonProperty(PropertyName = "positionId")]
        public string PositionId { get; set; }

        /// <summary>
        /// Gets or sets Details
        /// </summary>
        [JsonProperty(PropertyName = "details")]
        public List<VelnofenRealizationDetailLine> Details { get; set; }
    }

    /// <summary>
    /// Velnofen dynamic feature info
    /// </summary>
    public class VelnofenDynamicFeatureInfo
    {
        /// <summary>
        /// Gets or sets Entity id
        /// </summary>
        [JsonProperty(PropertyName = "entityId")]
        public string EntityId { get; set; }

        /// <summary>
        /// Gets or sets Object type
        /// </summary>
        [JsonProperty(PropertyName = "objectType")]
        public string ObjectType { get; set; }

        /// <summary>
        /// Gets or sets Dynamic feature id
        /// </summary>
        [JsonProperty(PropertyName = "dynamicFeatureId")]
        public string DynamicFeatureId { get; set; }

        /// <summary>
        /// Gets or sets Dynamic feature name
        /// </summary>
        [JsonProperty(PropertyName = "dynamicFeatureName")]
        public string DynamicFeatureName { get; set; }

        /// <summary>
        /// Gets or sets Dynamic feature value type id
        /// </summary>
        [JsonProperty(PropertyName = "dynamicFeatureValueTypeId")]
        public string DynamicFeatureValueTypeId { get; set; }

        /// <summary>
        /// Gets or sets Dynamic feature value
        /// </summary>
        [JsonProperty(PropertyName = "dynamicFeatureValue")]
        public string DynamicFeatureValue { get; set; }
    }

    /// <summary>
    /// Velnofen document position
    /// </summary>
    public class VelnofenDocumentPosition
    {
        /// <summary>
        /// Gets or sets Id
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets Assortment id
        /// </summary>
        [JsonProperty(PropertyName = "assortmentId")]
        public string AssortmentId { get; set; }

        /// <summary>
        /// Gets or sets Assortment name
        /// </summary>
        [JsonProperty(PropertyName = "assortmentName")]
        public string AssortmentName { get; set; }

        /// <summary>
        /// Gets or sets Assortment symbol
        /// </summary>
        [JsonProperty(PropertyName = "assortmentSymbol")]
        public string AssortmentSymbol { get; set; }

        /// <summary>
        /// Gets or sets Assortment external id
        /// </summary>
        [JsonProperty(PropertyName = "assortmentExternalId")]
        public string AssortmentExternalId { get; set; }

        /// <summary>
        /// Gets or sets Document id
        /// </summary>
        [JsonProperty(PropertyName = "documentId")]
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets Document number
        /// </summary>
        [JsonProperty(PropertyName = "documentNumber")]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Gets or sets Document external id
        /// </summary>
        [JsonProperty(PropertyName = "documentExternalId")]
        public string DocumentExternalId { get; set; }

        /// <summary>
        /// Gets or sets External id
        /// </summary>
        [JsonProperty(PropertyName = "externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Gets or sets Quantity requested
        /// </summary>
        [JsonProperty(PropertyName = "quantityRequested")]
        public string QuantityRequested { get; set; }

        /// <summary>
        /// Gets or sets Quantity completed
        /// </summary>
        [JsonProperty(PropertyName = "quantityCompleted")]
        public string QuantityCompleted { get; set; }

        /// <summary>
        /// Gets or sets Quantity packed
        /// </summary>
        [JsonProperty(PropertyName = "quantityPacked")]
        public string QuantityPacked { get; set; }

        /// <summary>
        /// Gets or sets Quantity realized
        /// </summary>
        [JsonProperty(PropertyName = "quantityRealized")]
        public string QuantityRealized { get; set; }

        /// <summary>
        /// Gets or sets Position realization details
        /// </summary>
        [JsonProperty(PropertyName = "positionRealizationDetails")]
        public VelnofenRealizationDetail PositionRealizationDetails { get; set; }

        /// <summary>
        /// Gets or sets Dynamic features
        /// </summary>
        [JsonProperty(PropertyName = "dynamicFeatures")]
        public List<VelnofenDynamicFeatureInfo> DynamicFeatures { get; set; }
    }

    /// <summary>
    /// Velnofen document shipping service parameter
    /// </summary>
    public class VelnofenDocumentShippingServiceParameter
    {
        /// <summary>
        /// Gets or sets Service id
        /// </summary>
        [JsonProperty(PropertyName = "serviceId")]
        public string ServiceId { get; set; }

        /// <summary>
        /// Gets or sets Service name
        /// </summary>
        [JsonProperty(PropertyName = "serviceName")]
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets Value type
        /// </summary>
        [JsonProperty(PropertyName = "valueType")]
        public string ValueType { get; set; }

        /// <summary>
        /// Gets or sets Value
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets Shipping definition code
        /// </summary>
        [JsonProperty(PropertyName = "shippingDefinitionCode")]
        public string ShippingDefinitionCode { get; set; }

        /// <summary>
        /// Gets or sets Shipping service type name
        /// </summary>
        [JsonProperty(PropertyName = "shippingServiceTypeName")]
        public string ShippingServiceTypeName { get; set; }
    }

    /// <summary>
    /// Velnofen document
    /// </summary>
    public class VelnofenDocument
    {
        /// <summary>
        /// Gets or sets Id
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets Type
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets Number
        /// </summary>
        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        /// <summary>
        /// Gets or sets Order number
        /// </summary>
        [JsonProperty(PropertyName = "orderNumber")]
        public string OrderNumber { get; set; }

        /// <summary>
        /// Gets or sets Shipping to parameters
        /// </summary>
        [JsonProperty(PropertyName = "shippingToParameters")]
        public string ShippingToParameters { get; set; }

        /// <summary>
        /// Gets or sets Priority
        /// </summary>
        [JsonProperty(PropertyName = "priority")]
        public string Priority { get; set; }

        /// <summary>
        /// Gets or sets Status
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets Warehouse document status name
        /// </summary>
        [JsonProperty(PropertyName = "warehouseDocumentStatusName")]
        public string WarehouseDocumentStatusName { get; set; }

        /// <summary>
        /// Gets or sets External id
        /// </summary>
        [JsonProperty(PropertyName = "externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Gets or sets Currency
        /// </summary>
        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Gets or sets Create date
        /// </summary>
        [JsonProperty(PropertyName = "createDate")]
        public string CreateDate { get; set; }

        /// <summary>
        /// Gets or sets Realization status
        /// </summary>
        [JsonProperty(PropertyName = "realizationStatus")]
        public string RealizationStatus { get; set; }

        /// <summary>
        /// Gets or sets Target warehouse
        /// </summary>
        [JsonProperty(PropertyName = "targetWarehouse")]
        public string TargetWarehouse { get; set; }

        /// <summary>
        /// Gets or sets Shipping to address name
        /// </summary>
        [JsonProperty(PropertyName = "shippingToAddressName")]
        public string ShippingToAddressName { get; set; }

        /// <summary>
        /// Gets or sets Shipping to address street
        /// </summary>
        [JsonProperty(PropertyName = "shippingToAddressStreet")]
        public string ShippingToAddressStreet { get; set; }

        /// <summary>
        /// Gets or sets Original shipping definition
        /// </summary>
        [JsonProperty(PropertyName = "originalShippingDefinition")]
        public string OriginalShippingDefinition { get; set; }

        /// <summary>
        /// Gets or sets Set user
        /// </summary>
        [JsonProperty(PropertyName = "setUser")]
        public string SetUser { get; set; }

        /// <summary>
        /// Gets or sets Requested quantity
        /// </summary>
        [JsonProperty(PropertyName = "requestedQuantity")]
        public string RequestedQuantity { get; set; }

        /// <summary>
        /// Gets or sets Realized quantity
        /// </summary>
        [JsonProperty(PropertyName = "realizedQuantity")]
        public string RealizedQuantity { get; set; }

        /// <summary>
        /// Gets or sets Document LK id
        /// </summary>
        [JsonProperty(PropertyName = "documentLKId")]
        public string DocumentLKId { get; set; }

        /// <summary>
        /// Gets or sets Shipping service parameters
        /// </summary>
        [JsonProperty(PropertyName = "shippingServiceParameters")]
        public List<VelnofenDocumentShippingServiceParameter> ShippingServiceParameters { get; set; }

        /// <summary>
        /// Gets or sets Document positions
        /// </summary>
        [JsonProperty(PropertyName = "documentPostion")]
        public List<VelnofenDocumentPosition> DocumentPositions { get; set; }
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IntegrationClients.Velnofen
{
    /// <summary>
    /// Velnofen adr definition DTO class
    /// </summary>
    public class VelnofenAdrDefinition
    {
        /// <summary>
        /// Gets or sets adr definition id
        /// </summary>
        [JsonProperty(PropertyName = "adrDefinitionId")]
        public int AdrDefinitionId { get; set; }

        /// <summary>
        /// Gets or sets UN number
        /// </summary>
        [JsonProperty(PropertyName = "unNumber")]
        public string UnNumber { get; set; }

        /// <summary>
        /// Gets or sets transport category
        /// </summary>
        [JsonProperty(PropertyName = "transportCategory")]
        public string TransportCategory { get; set; }

        /// <summary>
        /// Gets or sets packing group name
        /// </summary>
        [JsonProperty(PropertyName = "packingGroupName")]
        public string PackingGroupName { get; set; }

        /// <summary>
        /// Gets or sets specific regulations
        /// </summary>
        [JsonProperty(PropertyName = "specificRegulations")]
        public string SpecificRegulations { get; set; }

        /// <summary>
        /// Gets or sets tunnel restriction code
        /// </summary>
        [JsonProperty(PropertyName = "tunnelRestrictionCode")]
        public string TunnelRestrictionCode { get; set; }

        /// <summary>
        /// Gets or sets packing instructions
        /// </summary>
        [JsonProperty(PropertyName = "packingInstructions")]
        public string PackingInstructions { get; set; }

        /// <summary>
        /// Gets or sets packing specific regulations
        /// </summary>
        [JsonProperty(PropertyName = "packingSpecificRegulations")]
        public string PackingSpecificRegulations { get; set; }

        /// <summary>
        /// Gets or sets adr class
        /// </summary>
        [JsonProperty(PropertyName = "class")]
        public string Class { get; set; }

        /// <summary>
        /// Gets or sets classification code
        /// </summary>
        [JsonProperty(PropertyName = "classificationCode")]
        public string ClassificationCode { get; set; }

        /// <summary>
        /// Gets or sets tank ADR code
        /// </summary>
        [JsonProperty(PropertyName = "tankAdrCode")]
        public string TankAdrCode { get; set; }
    }

    /// <summary>
    /// Velnofen packaging method DTO class
    /// </summary>
    public class VelnofenPackagingMethod
    {
        /// <summary>
        /// Gets or sets unit id
        /// </summary>
        [JsonProperty(PropertyName = "unitId")]
        public int UnitId { get; set; }

        /// <summary>
        /// Gets or sets storage carrier type id
        /// </summary>
        [JsonProperty(PropertyName = "storageCarrierTypeId")]
        public int StorageCarrierTypeId { get; set; }

        /// <summary>
        /// Gets or sets quantity
        /// </summary>
        [JsonProperty(PropertyName = "quantity")]
        public int Quantity { get; set; }

        /// <summary>
        /// Gets or sets packaging height
        /// </summary>
        [JsonProperty(PropertyName = "packagingHeight")]
        public int PackagingHeight { get; set; }

        /// <summary>
        /// Gets or sets packaging width
        /// </summary>
        [JsonProperty(PropertyName = "packagingWidth")]
        public int PackagingWidth { get; set; }

        /// <summary>
        /// Gets or sets packaging length
        /// </summary>
        [JsonProperty(PropertyName = "packagingLength")]
        public int PackagingLength { get; set; }

        /// <summary>
        /// Gets or sets packaging net weight
        /// </summary>
        [JsonProperty(PropertyName = "packagingNetWeight")]
        public int PackagingNetWeight { get; set; }

        /// <summary>
        /// Gets or sets packaging gross weight
        /// </summary>
        [JsonProperty(PropertyName = "packagingGrossWeight")]
        public int PackagingGrossWeight { get; set; }
    }

    /// <summary>
    /// Velnofen dynamic feature DTO class
    /// </summary>
    public class VelnofenDynamicFeature
    {
        /// <summary>
        /// Gets or sets dynamic feature name
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets dynamic feature value
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets enable flag
        /// </summary>
        [JsonProperty(PropertyName = "enable")]
        public bool Enable { get; set; }
    }

    /// <summary>
    /// Velnofen create assortment DTO class
    /// </summary>
    public class VelnofenCreateAssortment
    {
        /// <summary>
        /// Gets or sets symbol
        /// <remarks>Required</remarks>
        /// </summary>
        [JsonProperty(PropertyName = "symbol")]
        public string Symbol { get; set; }

        /// <summary>
        /// Gets or sets additional symbol
        /// </summary>
        [JsonProperty(PropertyName = "additionalSymbol")]
        public string AdditionalSymbol { get; set; }

        /// <summary>
        /// Gets or sets name
        /// <remarks>Required</remarks>
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets assortment type id
        /// <remarks>Required</remarks>
        /// </summary>
        [JsonProperty(PropertyName = "assortmentTypeId")]
        public int? AssortmentTypeId { get; set; }

        /// <summary>
        /// Gets or sets unit id
        /// <remarks>Required</remarks>
        /// </summary>
        [JsonProperty(PropertyName = "unitId")]
        public int? UnitId { get; set; }

        /// <summary>
        /// Gets or sets despatch unit id
        /// </summary>
        [JsonProperty(PropertyName = "despatchUnitId")]
        public int? DespatchUnitId { get; set; }

        /// <summary>
        /// Gets or sets active flag
        /// </summary>
        [JsonProperty(PropertyName = "active")]
        public bool? Active { get; set; }

        /// <summary>
        /// Gets or sets description
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets short description
        /// </summary>
        [JsonProperty(PropertyName = "shortDescription")]
        public string ShortDescription { get; set; }

        /// <summary>
        /// Gets or sets crush resistance level
        /// </summary>
        [JsonProperty(PropertyName = "crushResistanceLevel")]
        public int? CrushResistanceLevel { get; set; }

        /// <summary>
        /// Gets or sets producer name
        /// </summary>
        [JsonProperty(PropertyName = "producerName")]
        public string ProducerName { get; set; }

        /// <summary>
        /// Gets or sets assortment group id
        /// </summary>
        [JsonProperty(PropertyName = "assortmentGroupId")]
        public int? AssortmentGroupId { get; set; }

        /// <summary>
        /// Gets or sets barcode type id
        /// </summary>
        [JsonProperty(PropertyName = "barcodeTypeId")]
        public int? BarcodeTypeId { get; set; }

        /// <summary>
        /// Gets or sets external id
        /// </summary>
        [JsonProperty(PropertyName = "externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Gets or sets height
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public int? Height { get; set; }

        /// <summary>
        /// Gets or sets width
        /// </summary>
        [JsonProperty(PropertyName = "width")]
        public int? Width { get; set; }

        /// <summary>
        /// Gets or sets length
        /// </summary>
        [JsonProperty(PropertyName = "length")]
        public int? Length { get; set; }

        /// <summary>
        /// Gets or sets net weight
        /// </summary>
        [JsonProperty(PropertyName = "netWeight")]
        public string NetWeight { get; set; }

        /// <summary>
        /// Gets or sets gross weight
        /// </summary>
        [JsonProperty(PropertyName = "grossWeight")]
        public string GrossWeight { get; set; }

        /// <summary>
        /// Gets or sets track serial number
        /// </summary>
        [JsonProperty(PropertyName = "trackSerialNumber")]
        public bool? TrackSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets serial number track definition
        /// </summary>
        [JsonProperty(PropertyName = "serialNumberTrackDefinition")]
        public VelnofenTrackDefinition SerialNumberTrackDefinition { get; set; }

        /// <summary>
        /// Gets or sets track lot number
        /// </summary>
        [JsonProperty(PropertyName = "trackLotNumber")]
        public bool? TrackLotNumber { get; set; }

        /// <summary>
        /// Gets or sets lot number track definition
        /// </summary>
        [JsonProperty(PropertyName = "lotNumberTrackDefinition")]
        public VelnofenTrackDefinition LotNumberTrackDefinition { get; set; }

        /// <summary>
        /// Gets or sets track expiration date
        /// </summary>
        [JsonProperty(PropertyName = "trackExpirationDate")]
        public bool? TrackExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets expiration date track definition
        /// </summary>
        [JsonProperty(PropertyName = "expirationDateTrackDefinition")]
        public VelnofenTrackDefinition ExpirationDateTrackDefinition { get; set; }

        /// <summary>
        /// Gets or sets track imei 1 number
        /// </summary>
        [JsonProperty(PropertyName = "trackImei1Number")]
        public bool? TrackImei1Number { get; set; }

        /// <summary>
        /// Gets or sets imei1 number track definition
        /// </summary>
        [JsonProperty(PropertyName = "imei1NumberTrackDefinition")]
        public VelnofenTrackDefinition Imei1NumberTrackDefinition { get; set; }

        /// <summary>
        /// Gets or sets track imei 2 number
        /// </summary>
        [JsonProperty(PropertyName = "trackImei2Number")]
        public bool? TrackImei2Number { get; set; }

        /// <summary>
        /// Gets or sets imei2 number track definition
        /// </summary>
        [JsonProperty(PropertyName = "imei2NumberTrackDefinition")]
        public VelnofenTrackDefinition Imei2NumberTrackDefinition { get; set; }

        /// <summary>
        /// Gets or sets track production date
        /// </summary>
        [JsonProperty(PropertyName = "trackProductionDate")]
        public bool? TrackProductionDate { get; set; }

        /// <summary>
        /// Gets or sets production date track definition
        /// </summary>
        [JsonProperty(PropertyName = "productionDateTrackDefinition")]
        public VelnofenTrackDefinition ProductionDateTrackDefinition { get; set; }

        /// <summary>
        /// Gets or sets track certificate
        /// </summary>
        [JsonProperty(PropertyName = "trackCertificate")]
        public bool? TrackCertificate { get; set; }

        /// <summary>
        /// Gets or sets certificate track definition
        /// </summary>
        [JsonProperty(PropertyName = "certificateTrackDefinition")]
        public VelnofenTrackDefinition CertificateTrackDefinition { get; set; }

        /// <summary>
        /// Gets or sets despatch blocked flag
        /// </summary>
        [JsonProperty(PropertyName = "isDespatchBlocked")]
        public bool? IsDespatchBlocked { get; set; }

        /// <summary>
        /// Gets or sets is dimension verification not required during inbound
        /// </summary>
        [JsonProperty(PropertyName = "isDimensionVerificationNotRequiredDuringInbound")]
        public bool? IsDimensionVerificationNotRequiredDuringInbound { get; set; }

        /// <summary>
        /// Gets or sets is inbound blocked
        /// </summary>
        [JsonProperty(PropertyName = "isInboundBlocked")]
        public bool? IsInboundBlocked { get; set; }

        /// <summary>
        /// Gets or sets is indivisible
        /// </summary>
        [JsonProperty(PropertyName = "isIndivisible")]
        public bool? IsIndivisible { get; set; }

        /// <summary>
        /// Gets or sets is type verification required
        /// </summary>
        [JsonProperty(PropertyName = "isTypeVerificationRequired")]
        public bool? IsTypeVerificationRequired { get; set; }

        /// <summary>
        /// Gets or sets warehouse symbols
        /// </summary>
        [JsonProperty(PropertyName = "warehouseSymbols")]
        public List<string> WarehouseSymbols { get; set; }

        /// <summary>
        /// Gets or sets barcodes
        /// </summary>
        [JsonProperty(PropertyName = "barcodes")]
        public List<string> Barcodes { get; set; }

        /// <summary>
        /// Gets or sets packaging methods
        /// </summary>
        [JsonProperty(PropertyName = "packagingMethods")]
        public List<VelnofenPackagingMethod> PackagingMethods { get; set; }

        /// <summary>
        /// Gets or sets is set items despatch allowed when set not available
        /// </summary>
        [JsonProperty(PropertyName = "isSetItemsDespatchAllowedWhenSetNotAvailable")]
        public bool? IsSetItemsDespatchAllowedWhenSetNotAvailable { get; set; }

        /// <summary>
        /// Gets or sets is reservations despatch creating allowed
        /// </summary>
        [JsonProperty(PropertyName = "isReservationsDespatchCreatingAllowed")]
        public bool? IsReservationsDespatchCreatingAllowed { get; set; }

        /// <summary>
        /// Gets or sets is photo taking required
        /// </summary>
        [JsonProperty(PropertyName = "isPhotoTakingRequired")]
        public bool? IsPhotoTakingRequired { get; set; }

        /// <summary>
        /// Gets or sets min expiration day count
        /// </summary>
        [JsonProperty(PropertyName = "minExpirationDayCount")]
        public int? MinExpirationDayCount { get; set; }

        /// <summary>
        /// Gets or sets is ADR
        /// </summary>
        [JsonProperty(PropertyName = "isAdr")]
        public bool? IsAdr { get; set; }

        /// <summary>
        /// Gets or sets ADR technical name
        /// </summary>
        [JsonProperty(PropertyName = "adrTechnicalName")]
        public string AdrTechnicalName { get; set; }

        /// <summary>
        /// Gets or sets ADR notes
        /// </summary>
        [JsonProperty(PropertyName = "adrNotes")]
        public string AdrNotes { get; set; }

        /// <summary>
        /// Gets or sets ADR is LQ exempt
        /// </summary>
        [JsonProperty(PropertyName = "adrIsLqExempt")]
        public bool? AdrIsLqExempt { get; set; }

        /// <summary>
        /// Gets or sets ADR is combined packaging
        /// </summary>
        [JsonProperty(PropertyName = "adrIsCombinedPackaging")]
        public bool? AdrIsCombinedPackaging { get; set; }

        /// <summary>
        /// Gets or sets ADR outer packaging
        /// </summary>
        [JsonProperty(PropertyName = "adrOuterPackaging")]
        public int? AdrOuterPackaging { get; set; }

        /// <summary>
        /// Gets or sets ADR inner packaging
        /// </summary>
        [JsonProperty(PropertyName = "adrInnerPackaging")]
        public int? AdrInnerPackaging { get; set; }

        /// <summary>
        /// Gets or sets ADR package substance quantity
        /// </summary>
        [JsonProperty(PropertyName = "adrPackagingSubstanceQuantity")]
        public int? AdrPackagingSubstanceQuantity { get; set; }

        /// <summary>
        /// Gets or sets ADR inner quantity
        /// </summary>
        [JsonProperty(PropertyName = "adrInnerQuantity")]
        public int? AdrInnerQuantity { get; set; }

        /// <summary>
        /// Gets or sets ADR outer packaging code
        /// </summary>
        [JsonProperty(PropertyName = "adrOuterPackagingCode")]
        public int? AdrOuterPackagingCode { get; set; }

        /// <summary>
        /// Gets or sets ADR inner packaging code
        /// </summary>
        [JsonProperty(PropertyName = "adrInnerPackagingCode")]
        public int? AdrInnerPackagingCode { get; set; }

        /// <summary>
        /// Gets or sets ADR definition
        /// </summary>
        [JsonProperty(PropertyName = "adrDefinition")]
        public VelnofenAdrDefinition AdrDefinition { get; set; }

        /// <summary>
        /// Gets or sets physical state
        /// </summary>
        [JsonProperty(PropertyName = "physicalState")]
        public int? PhysicalState { get; set; }

        /// <summary>
        /// Gets or sets volume
        /// </summary>
        [JsonProperty(PropertyName = "volume")]
        public int? Volume { get; set; }

        /// <summary>
        /// Gets or sets is volume calculated automatically
        /// </summary>
        [JsonProperty(PropertyName = "isVolumeCalculatedAutomatically")]
        public bool? IsVolumeCalculatedAutomatically { get; set; }

        /// <summary>
        /// Gets or sets barcode generator pattern id
        /// </summary>
        [JsonProperty(PropertyName = "barcodeGeneratorPatternId")]
        public int? BarcodeGeneratorPatternId { get; set; }

        /// <summary>
        /// Gets or sets dynamic features
        /// </summary>
        [JsonProperty(PropertyName = "dynamicFeatures")]
        public List<VelnofenDynamicFeature> DynamicFeatures { get; set; }

        /// <summary>
        /// Gets or sets best before days number
        /// </summary>
        [JsonProperty(PropertyName = "bestBeforeDaysNumber")]
        public int? BestBeforeDaysNumber { get; set; }

        /// <summary>
        /// Gets or sets always show tracked features subprocess in despatch processes
        /// </summary>
        [JsonProperty(PropertyName = "alwaysShowTrackedFeaturesSubprocessInDespatchProcesses")]
        public bool? AlwaysShowTrackedFeaturesSubprocessInDespatchProcesses { get; set; }
    }

    /// <summary>
    /// Velnofen create assortment result DTO class
    /// </summary>
    public class VelnofenCreateAssortmentResult
    {
        /// <summary>
        /// Gets or sets feniks assortment id
        /// </summary>
        [JsonProperty(PropertyName = "feniksAssortmentId")]
        public int FeniksAssortmentId { get; set; }

        /// <summary>
        /// Gets or sets external id
        /// </summary>
        [JsonProperty(PropertyName = "externalIdentifier")]
        public string ExternalIdentifier { get; set; }

        /// <summary>
        /// Gets or sets state
        /// </summary>
        [JsonProperty(PropertyName = "state")]
        public int State { get; set; }

        /// <summary>
        /// Gets or sets failure reason
        /// </summary>
        [JsonProperty(PropertyName = "failureReason")]
        public string FailureReason { get; set; }
    }
}

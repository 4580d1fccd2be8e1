/*
 * Models a shipment request sent as one JSON object, and the VelnofenShipment record read back.
 * The request nests a receiver, shipment info with optional COD and insurance blocks, attributes,
 * and a list of key-value meta entries. Three members have initial values: Weight 1,
 * PickupPointSize 2 and a printer name. These are serialized unless the caller overwrites them,
 * and they survive deserialization when the key is absent. Every other member starts at its type
 * default.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IntegrationClients.Velnofen
{
	public class VelnofenReceiver
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// These JSON keys use underscores and the spelling adress. The attribute strings, not the
		/// property names, must match the payload.
		/// </summary>
		[JsonProperty("adress_line_1")]
		public string AddressLine1 { get; set; }

		[JsonProperty("adress_line_2")]
		public string AddressLine2 { get; set; }

		[JsonProperty("zipcode")]
		public string ZipCode { get; set; }

		[JsonProperty("city")]
		public string City { get; set; }

		[JsonProperty("countryCode")]
		public string CountryCode { get; set; }

		[JsonProperty("stateCode")]
		public string StateCode { get; set; }

		[JsonProperty("contact")]
		public string Contact { get; set; }

		[JsonProperty("phone")]
		public string Phone { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }
	}

	public class VelnofenShipmentCod
	{
		[JsonProperty("currency")]
		public string Currency { get; set; }

		/// <summary>
		/// A double, so money summed before assignment can carry binary rounding: 0.1 + 0.2
		/// serializes as 0.30000000000000004.
		/// </summary>
		[JsonProperty("coD_Value")]
		public double CodValue { get; set; }
	}

	public class VelnofenShipmentInsurance
	{
		[JsonProperty("currency")]
		public string Currency { get; set; }

		[JsonProperty("insurance_Value")]
		public double InsuranceValue { get; set; }
	}

	public class VelnofenShipmentInfo
	{
		[JsonProperty("service")]
		public string Service { get; set; }

		[JsonProperty("order_number")]
		public string OrderNumber { get; set; }

		[JsonProperty("content")]
		public string Content { get; set; }

		[JsonProperty("ref_number")]
		public string RefNumber { get; set; }

		/// <summary>
		/// A null Cod or Insurance is written as JSON null under Newtonsoft's default null
		/// handling, not left out, so the key is present either way.
		/// </summary>
		[JsonProperty("cod")]
		public VelnofenShipmentCod Cod { get; set; }

		[JsonProperty("insurance")]
		public VelnofenShipmentInsurance Insurance { get; set; }

		/// <summary>
		/// Starts at 1, so a request built without setting Weight still sends 1 rather than 0.
		/// </summary>
		[JsonProperty("weight")]
		public double Weight { get; set; } = 1;
	}

	public class VelnofenShipmentAttributes
	{
		[JsonProperty("customerkeyname")]
		public string CustomerKeyName { get; set; }

		/// <summary>
		/// An int with no initial value, so a count that is never set serializes as 0.
		/// </summary>
		[JsonProperty("parcels_qty")]
		public int ParcelsQty { get; set; }

		[JsonProperty("pickup_point_nb")]
		public string PickupPointNb { get; set; }

		[JsonProperty("swapit")]
		public bool Swapit { get; set; }

		[JsonProperty("createdBy")]
		public string CreatedBy { get; set; }

		/// <summary>
		/// Starts at 2 and is sent as 2 unless changed.
		/// </summary>
		[JsonProperty("pickup_point_size")]
		public int PickupPointSize { get; set; } = 2;
	}

	public class VelnofenShipmentMeta
	{
		[JsonProperty("key")]
		public string Key { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }
	}

	public class VelnofenShipmentRequest
	{
		[JsonProperty("receiver")] 
		public VelnofenReceiver Receiver { get; set; }

		[JsonProperty("shipment")]
		public VelnofenShipmentInfo Shipment { get; set; }

		[JsonProperty("attributes")]
		public VelnofenShipmentAttributes Attributes { get; set; }

		[JsonProperty("shipmentMeta")]
		public List<VelnofenShipmentMeta> ShipmentMeta { get; set; }

		/// <summary>
		/// This fixed printer name is sent whenever the caller does not assign another.
		/// </summary>
		[JsonProperty("printer")]
		public string Printer { get; set; } = "DefaultPrinter";
	}
	
	/// <summary>
	/// A read-side record whose DateTime members are non-nullable. A JSON null in any of them makes
	/// deserialization throw, while a missing key leaves DateTime.MinValue, which callers have to
	/// compare against to detect an absent date.
	/// </summary>
	public class VelnofenShipment
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("creationTime")]
		public DateTime CreationTime { get; set; }

		[JsonProperty("shipmentState")]
		public int ShipmentState { get; set; }

		/// <summary>
		/// JSON text held as a string; reading its contents needs a second deserialization.
		/// </summary>
		[JsonProperty("docJSON")]
		public string DocJson { get; set; }

		[JsonProperty("oNo")]
		public string ONo { get; set; }

		[JsonProperty("pNo")]
		public string PNo { get; set; }

		[JsonProperty("rCountry")]
		public string RCountry { get; set; }

		[JsonProperty("rName")]
		public string RName { get; set; }

		[JsonProperty("refId")]
		public string RefId { get; set; }

		[JsonProperty("sNo")]
		public string SNo { get; set; }

		[JsonProperty("sPhone")]
		public string SPhone { get; set; }

		[JsonProperty("toSend")]
		public string ToSend { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("updateTime")]
		public DateTime UpdateTime { get; set; }

		[JsonProperty("myKey")]
		public string MyKey { get; set; }

		[JsonProperty("exceptionsCount")]
		public int ExceptionsCount { get; set; }

		[JsonProperty("shipmentsCount")]
		public int ShipmentsCount { get; set; }

		[JsonProperty("companyNameKey")]
		public string CompanyNameKey { get; set; }

		[JsonProperty("removedDate")]
		public string RemovedDate { get; set; }

		[JsonProperty("trackingUrl")]
		public string TrackingUrl { get; set; }

		[JsonProperty("delivered")]
		public DateTime Delivered { get; set; }

		[JsonProperty("firstPrintDate")]
		public DateTime FirstPrintDate { get; set; }

		[JsonProperty("lastPrintDate")]
		public DateTime LastPrintDate { get; set; }

		[JsonProperty("lastStatusCheck")]
		public DateTime LastStatusCheck { get; set; }

		[JsonProperty("packagesNumber")]
		public int PackagesNumber { get; set; }

		[JsonProperty("services")]
		public string Services { get; set; }

		[JsonProperty("qqty")]
		public int Qqty { get; set; }

		[JsonProperty("shipStateString")]
		public string ShipStateString { get; set; }

		[JsonProperty("deliveredString")]
		public string DeliveredString { get; set; }

		[JsonProperty("manifestId")]
		public string ManifestId { get; set; }

		[JsonProperty("courierstatedesc")]
		public string CourierStateDesc { get; set; }

		[JsonProperty("encourierstatedesc")]
		public string EnCourierStateDesc { get; set; }

		[JsonProperty("firstscandate")]
		public DateTime FirstScanDate { get; set; }

		[JsonProperty("lastscandate")]
		public DateTime LastScanDate { get; set; }

		[JsonProperty("claim")]
		public string Claim { get; set; }
	}
}

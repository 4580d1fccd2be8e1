/*
 * Defines the JSON bodies for two confirmations. An order confirmation nests items, each with a
 * serial number list, plus packages. A return confirmation reuses the same item type and adds a
 * reason code and a location. Each body carries its auth token as a field of the serialized
 * object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IntegrationClients.Velnofen
{
	public class VelnofenNetSuiteItem
	{
		[JsonProperty("lineid")]
		public string LineId { get; set; }

		[JsonProperty("sku")] 
		public string Sku { get; set; }

		[JsonProperty("quantity")]
		public int Quantity { get; set; }

		/// <summary>
		/// Serialized as an array of objects, each holding one serial key. A null list is written
		/// as JSON null under Newtonsoft's default null handling, not left out.
		/// </summary>
		[JsonProperty("serialnumbers")]
		public List<VelnofenSerialNumber> SerialNumbers { get; set; }
	}

	public class VelnofenNetSuitePackage
	{
		[JsonProperty("weight")] 
		public string Weight { get; set; }

		[JsonProperty("trackingNumber")] 
		public string TrackingNumber { get; set; }
	}

	public class VelnofenNetSuiteOrderConfirmation
	{
		[JsonProperty("ordernumber")] 
		public string OrderNumber { get; set; }

		[JsonProperty("shippingmethod")] 
		public string ShippingMethod { get; set; }

		[JsonProperty("items")] 
		public List<VelnofenNetSuiteItem> Items { get; set; }

		[JsonProperty("packages")] 
		public List<VelnofenNetSuitePackage> Packages { get; set; }

		[JsonProperty("authToken")]
		public string AuthToken { get; set; }
	}

	public class VelnofenNetSuiteRmaConfirmation
	{
		[JsonProperty("ordernumber")]
		public string OrderNumber { get; set; }

		[JsonProperty("items")]
		public List<VelnofenNetSuiteItem> Items { get; set; }

		[JsonProperty("authToken")]
		public string AuthToken { get; set; }

		[JsonProperty("reasoncode")]
		public string ReasonCode { get; set; }

		[JsonProperty("location")]
		public string Location { get; set; }
	}
}

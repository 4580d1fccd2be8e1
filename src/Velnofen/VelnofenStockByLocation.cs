/*
 * Maps one stock record for a location, where every field arrives as text, including quantities,
 * dimensions, weight, volume and dates. Numeric use needs parsing. A null value from a missing key
 * makes int.Parse or double.Parse throw, and so does empty or malformed text, whereas TryParse
 * returns false instead.
 */
using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
	public class VelnofenStockByLocation
	{
		/// <summary>
		/// Keys such as imeI2, locationHight and clasOfSCCC must stay exactly as written in the
		/// attributes to match the payload. The property names can change freely.
		/// </summary>
		[JsonProperty("imeI2")]
		public string Imei2 { get; set; }

		[JsonProperty("imeI1")]
		public string Imei1 { get; set; }

		[JsonProperty("expDate")]
		public string ExpDate { get; set; }

		[JsonProperty("batch")]
		public string Batch { get; set; }

		[JsonProperty("serialNumber")]
		public string SerialNumber { get; set; }

		[JsonProperty("goodsOwner")]
		public string GoodsOwner { get; set; }

		[JsonProperty("warehouse")]
		public string Warehouse { get; set; }

		[JsonProperty("dateCreated")]
		public string DateCreated { get; set; }

		[JsonProperty("goodsGroup")]
		public string GoodsGroup { get; set; }

		[JsonProperty("locationHight")]
		public string LocationHeight { get; set; }

		[JsonProperty("itemHight")]
		public string ItemHeight { get; set; }

		[JsonProperty("itemWidth")]
		public string ItemWidth { get; set; }

		[JsonProperty("itemLength")]
		public string ItemLength { get; set; }

		[JsonProperty("totalVolume")]
		public string TotalVolume { get; set; }

		[JsonProperty("totalWeight")]
		public string TotalWeight { get; set; }

		[JsonProperty("unit")]
		public string Unit { get; set; }

		/// <summary>
		/// AvailableQuantity and AvailableQuantityOnStock are separate strings, and nothing here
		/// relates them to TotalQuantity.
		/// </summary>
		[JsonProperty("availableQuantity")]
		public string AvailableQuantity { get; set; }

		[JsonProperty("availableQuantityOnStock")]
		public string AvailableQuantityOnStock { get; set; }

		[JsonProperty("totalQuantity")]
		public string TotalQuantity { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("itemSymbol")]
		public string ItemSymbol { get; set; }

		[JsonProperty("warehouseLocation")]
		public string WarehouseLocation { get; set; }

		[JsonProperty("clasOfSCCC")]
		public string ClassOfSscc { get; set; }

		[JsonProperty("sscc")]
		public string Sscc { get; set; }

		[JsonProperty("defaultBarcode")]
		public string DefaultBarcode { get; set; }
	}
}

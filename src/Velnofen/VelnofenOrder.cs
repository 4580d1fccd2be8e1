/*
 * Maps an order payload and its lines from JSON, with VelnofenOrder holding the header fields and
 * the EspOrderLines list of VelnofenOrderLine. Each line repeats values also found on the header,
 * such as CompanyName, DeliveryNoteNb and OrderType, and nothing here keeps the two in step. Apart
 * from the int identifiers and the two double quantities on lines, every value is text, so dates,
 * amounts and flags need parsing before use.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IntegrationClients.Velnofen
{
	public class VelnofenOrderLine
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("deliveryNoteNb")]
		public string DeliveryNoteNb { get; set; }

		[JsonProperty("item")]
		public string Item { get; set; }

		/// <summary>
		/// The C# name differs from the JSON key. Only the string in the attribute has to match the
		/// payload, so renaming the property is harmless, but editing the key string breaks the
		/// mapping.
		/// </summary>
		[JsonProperty("indeks")]
		public string Index { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// Qty and RealizedQty are double while VelnofenNetSuiteItem.Quantity is int. Copying with
		/// an explicit cast truncates toward zero, so 2.7 becomes 2 and -0.5 becomes 0.
		/// </summary>
		[JsonProperty("qty")]
		public double Qty { get; set; }

		[JsonProperty("orderId")]
		public int OrderId { get; set; }

		[JsonProperty("companyName")]
		public string CompanyName { get; set; }

		[JsonProperty("removedBy")]
		public string RemovedBy { get; set; }

		[JsonProperty("removedDate")]
		public string RemovedDate { get; set; }

		[JsonProperty("createdBy")]
		public string CreatedBy { get; set; }

		[JsonProperty("batch")]
		public string Batch { get; set; }

		[JsonProperty("expDate")]
		public string ExpDate { get; set; }

		[JsonProperty("extLineIdent")]
		public string ExtLineIdent { get; set; }

		[JsonProperty("addInfo")]
		public string AddInfo { get; set; }

		[JsonProperty("realizedQty")]
		public double RealizedQty { get; set; }

		/// <summary>
		/// A single string, whereas VelnofenNetSuiteItem carries a list of VelnofenSerialNumber.
		/// Turning one into the other needs a split whose separator this type does not define.
		/// </summary>
		[JsonProperty("serialNumbers")]
		public string SerialNumbers { get; set; }

		[JsonProperty("feniksPositionId")]
		public int FeniksPositionId { get; set; }

		[JsonProperty("orderType")]
		public string OrderType { get; set; }

		[JsonProperty("lineCustomsValueAmount")]
		public string LineCustomsValueAmount { get; set; }

		[JsonProperty("lineCustomsValueCurrencyCode")]
		public string LineCustomsValueCurrencyCode { get; set; }
	}

	public class VelnofenOrder
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("companyName")]
		public string CompanyName { get; set; }

		/// <summary>
		/// Kept as text, so any date comparison needs a parse whose format this class does not fix.
		/// RemovedDate and the line dates are likewise text.
		/// </summary>
		[JsonProperty("date")]
		public string Date { get; set; }

		[JsonProperty("orderNb")]
		public string OrderNb { get; set; }

		[JsonProperty("orderType")]
		public string OrderType { get; set; }

		[JsonProperty("deliveryNoteNb")]
		public string DeliveryNoteNb { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("city")]
		public string City { get; set; }

		[JsonProperty("zipCode")]
		public string ZipCode { get; set; }

		[JsonProperty("receivername")]
		public string ReceiverName { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("telephone")]
		public string Telephone { get; set; }

		[JsonProperty("street")]
		public string Street { get; set; }

		[JsonProperty("countryCode")]
		public string CountryCode { get; set; }

		[JsonProperty("cState")]
		public string CState { get; set; }

		[JsonProperty("courier")]
		public string Courier { get; set; }

		[JsonProperty("reference")]
		public string Reference { get; set; }

		/// <summary>
		/// COD amount is text here but a double in VelnofenShipmentCod; moving it into a shipment
		/// needs a parse that can fail on empty or malformed text.
		/// </summary>
		[JsonProperty("codValue")]
		public string CodValue { get; set; }

		[JsonProperty("codCurrency")]
		public string CodCurrency { get; set; }

		[JsonProperty("remarks")]
		public string Remarks { get; set; }

		[JsonProperty("additionalCustomerNb")]
		public string AdditionalCustomerNb { get; set; }

		[JsonProperty("stockLocation")]
		public string StockLocation { get; set; }

		/// <summary>
		/// Holds JSON text nested inside the JSON payload. It arrives as an escaped string and
		/// needs a second deserialization before its contents can be read.
		/// </summary>
		[JsonProperty("orderDocJson")]
		public string OrderDocJson { get; set; }

		[JsonProperty("createdBy")]
		public string CreatedBy { get; set; }

		[JsonProperty("fStatus")]
		public string FStatus { get; set; }

		[JsonProperty("fErrorMessage")]
		public string FErrorMessage { get; set; }

		[JsonProperty("removedBy")]
		public string RemovedBy { get; set; }

		[JsonProperty("removedDate")]
		public string RemovedDate { get; set; }

		/// <summary>
		/// Null when the key is missing from the payload, so code iterating it needs a null check;
		/// an empty JSON array gives an empty list instead.
		/// </summary>
		[JsonProperty("espOrderLines")]
		public List<VelnofenOrderLine> EspOrderLines { get; set; }

		[JsonProperty("receiverCompany")]
		public string ReceiverCompany { get; set; }

		/// <summary>
		/// Base64 text is a third larger than the bytes it encodes: a 3,000-byte invoice becomes
		/// 4,000 characters. The key carries a trailing S that the property name drops.
		/// </summary>
		[JsonProperty("invoiceBase64S")]
		public string InvoiceBase64 { get; set; }

		[JsonProperty("specialServices")]
		public string SpecialServices { get; set; }

		[JsonProperty("docInfoID")]
		public string DocInfoId { get; set; }

		[JsonProperty("feniksID")]
		public string FeniksId { get; set; }

		[JsonProperty("fReservationAllowed")]
		public string FReservationAllowed { get; set; }

		[JsonProperty("location")]
		public string Location { get; set; }

		/// <summary>
		/// ModifiedBy and ModifiedId map to keys spelled modifed, and the attribute strings must
		/// keep that spelling to match the payload.
		/// </summary>
		[JsonProperty("modifedBy")]
		public string ModifiedBy { get; set; }

		[JsonProperty("modifedID")]
		public string ModifiedId { get; set; }

		[JsonProperty("returnReasonCode")]
		public string ReturnReasonCode { get; set; }

		[JsonProperty("shipmentID")]
		public string ShipmentId { get; set; }

		[JsonProperty("shipmentException")]
		public string ShipmentException { get; set; }
	}
}

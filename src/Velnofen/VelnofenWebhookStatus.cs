using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
	/// <summary>
	/// Status webhook payload. The status ids are nullable, so a status the webhook omits stays
	/// null instead of reading as 0.
	/// </summary>
	public class VelnofenWebhookStatus
	{
		[JsonProperty("documentId")]
		public int DocumentId { get; set; }

		/// <summary>
		/// A string here, while VelnofenOrderDocument.ExternalId is an int; compare the two only
		/// after conversion.
		/// </summary>
		[JsonProperty("documentExternalId")]
		public string DocumentExternalId { get; set; }

		[JsonProperty("documentStatusId")]
		public int? DocumentStatusId { get; set; }

		[JsonProperty("warehouseDocumentStatusId")]
		public int? WarehouseDocumentStatusId { get; set; }

		[JsonProperty("realizationStatusId")]
		public int? RealizationStatusId { get; set; }
	}
}

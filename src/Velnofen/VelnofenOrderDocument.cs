/*
 * Carries a PDF upload request as base64 text with an int external id. The result returns its own
 * id, document info as base64 and the same kind of external id, so a result can be matched to its
 * request.
 */
using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
	public class VelnofenOrderDocument
	{
		[JsonProperty("filePatch")]
		public string FilePath { get; set; }

		[JsonProperty("fileName")]
		public string FileName { get; set; }

		[JsonProperty("pdfInBase64String")]
		public string PdfInBase64String { get; set; }

		[JsonProperty("waitForInvoice")]
		public bool WaitForInvoice { get; set; }

		[JsonProperty("externalId")]
		public int ExternalId { get; set; }
	}

	public class VelnofenOrderDocumentResult
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("docInfoInBase64String")]
		public string DocInfoInBase64String { get; set; }

		[JsonProperty("externalId")]
		public int ExternalId { get; set; }
	}
}

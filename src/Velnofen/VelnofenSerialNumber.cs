/*
 * Wraps one serial string so that lists serialize as objects with a serial key.
 */
using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
	public class VelnofenSerialNumber
	{
		[JsonProperty("serial")]
		public string Serial { get; set; }
	}
}

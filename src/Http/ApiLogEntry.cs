/*
 * Defines the log sink contract and the record SendAsync fills for each attempt, with masked and
 * truncated texts.
 */
namespace IntegrationClients.Http
{
    /// <summary>
    /// Odbiorca dziennika wywołań; implementację podaje wywołujący w ApiClientOptions.LogSink.
    /// </summary>
    public interface ILogSink
    {
        void Log(ApiLogEntry entry);
    }

    public sealed class ApiLogEntry
    {
        public string Client { get; set; }
        public string Operation { get; set; }
        public string Method { get; set; }
        public string Url { get; set; }
        public string Request { get; set; }
        public int? StatusCode { get; set; }
        public string Response { get; set; }
        public long ElapsedMs { get; set; }
        /// <summary>
        /// One-based; SendAsync stores its zero-based counter plus one.
        /// </summary>
        public int Attempt { get; set; }
        public string Error { get; set; }
    }
}

/*
 * Sends HTTP requests for derived REST clients through one retry loop. Each attempt may first wait
 * on a token-bucket limiter, then builds a fresh request from the factory, reads the response as
 * text or bytes, logs a masked entry, and either returns the response or sleeps and tries again.
 * RetryMode decides what is retried: status codes go through IsRetryable, timeouts are retried
 * only under All, and connection errors are retried unless the mode is None. The wait between
 * attempts is Retry-After capped at MaxRetryDelay, or otherwise exponential backoff. The options
 * object supplies the clock and delay to the limiter and the secrets used for masking logs and
 * exception messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IntegrationClients.Http
{
    /// <summary>
    /// Konfiguracja wspólna dla klientów REST.
    /// Limit zapytań jest wyłączony, dopóki RequestsPerMinute nie jest większe od zera.
    /// </summary>
    public class ApiClientOptions
    {
        public int RequestsPerMinute { get; set; }
        /// <summary>
        /// Zero or less makes the constructor use RequestsPerMinute / 20, with a minimum of 1; for
        /// example, 120 per minute gives a burst of 6.
        /// </summary>
        public int Burst { get; set; }
        /// <summary>
        /// Set as HttpClient.Timeout, so it limits each attempt separately. When it expires,
        /// SendAsync sees an OperationCanceledException while the caller's token is not cancelled.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Counts extra attempts after the first, so 3 allows up to 4 sends in total (attempt 0 to
        /// 3).
        /// </summary>
        public int MaxRetries { get; set; } = 3;
        public TimeSpan RetryBaseDelay { get; set; } = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Caps both a server-given Retry-After and the computed backoff.
        /// </summary>
        public TimeSpan MaxRetryDelay { get; set; } = TimeSpan.FromSeconds(30);
        public ILogSink LogSink { get; set; }
        /// <summary>Znane sekrety do zamaskowania w logach/wyjątkach.</summary>
        public Func<IEnumerable<string>> Secrets { get; set; }
        /// <summary>
        /// Applied separately to the request text and the response text, after masking.
        /// </summary>
        public int LogBodyMaxChars { get; set; } = 4000;

        /// <summary>Zastępowalny zegar (testy). Domyślnie UTC.</summary>
        public Func<DateTime> UtcNow { get; set; }

        /// <summary>Test seam: jak klient robi przerwę (retry/rate-limit). Domyślnie Task.Delay(t, ct).</summary>
        public Func<TimeSpan, CancellationToken, Task> Delay { get; set; }
    }

    /// <summary>
    /// Bytes is filled only for a successful binary read, and Body then holds a size placeholder
    /// instead of content.
    /// </summary>
    public sealed class ApiResponse
    {
        public int StatusCode { get; set; }
        public string Body { get; set; }
        public byte[] Bytes { get; set; }
        public TimeSpan? RetryAfter { get; set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }

    /// <summary>
    /// Polityka ponawiania w ApiClientBase.SendAsync.
    /// </summary>
    public enum RetryMode
    {
        /// <summary>429, 5xx, timeouts and connection errors are retried.</summary>
        All,
        /// <summary>Only 429 and connection errors are retried.</summary>
        RateLimitOnly,
        /// <summary>Nothing is retried.</summary>
        None
    }

    /// <summary>
    /// Thrown by SendAsync only for timeouts and connection failures; HTTP error statuses come back
    /// as an ApiResponse.
    /// </summary>
    public class ApiTransportException : Exception
    {
        public ApiTransportException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>
    /// Warstwa transportowa wspólna dla REST-owych integracji: wysyłka z rate limitem, retry na 5xx
    /// i limit 429 oraz logowaniem do ILogSink (z zamaskowanymi sekretami).
    /// </summary>
    public abstract class ApiClientBase : IDisposable
    {
        private readonly ApiClientOptions _options;
        /// <summary>
        /// Stays null when RequestsPerMinute is zero or less, which makes SendAsync skip rate
        /// limiting.
        /// </summary>
        private readonly RateLimiter _limiter;
        private readonly Func<TimeSpan, CancellationToken, Task> _delay;
        private readonly string _clientName;

        protected ApiClientBase(string clientName, HttpMessageHandler handler, ApiClientOptions options)
        {
            _clientName = clientName;
            _options = options ?? new ApiClientOptions();
            // The same delay serves retries and subclasses through DelayAsync. The limiter
            // receives the raw option and applies its own default.
            _delay = _options.Delay ?? ((t, ct) => Task.Delay(t, ct));
            // When a handler is given, the HttpClient owns it and disposes it in Dispose.
            Http = handler == null ? new HttpClient() : new HttpClient(handler, disposeHandler: true);
            Http.Timeout = _options.Timeout;
            if (_options.RequestsPerMinute > 0)
            {
                int burst = _options.Burst > 0 ? _options.Burst : Math.Max(1, _options.RequestsPerMinute / 20);
                _limiter = new RateLimiter(_options.RequestsPerMinute, burst, _options.UtcNow, _options.Delay);
            }
        }

        protected HttpClient Http { get; }
        protected ApiClientOptions Options => _options;
        protected Task DelayAsync(TimeSpan time, CancellationToken ct) => _delay(time, ct);
        public void Dispose() => Http.Dispose();

        /// <summary>
        /// Wysyła żądanie. requestFactory tworzy kolejną instancję żądania przy każdej próbie
        /// (HttpRequestMessage nie nadaje się do ponownego wysłania).
        /// </summary>
        protected async Task<ApiResponse> SendAsync(string operation, Func<HttpRequestMessage> requestFactory,
            CancellationToken ct, bool binary = false, RetryMode retry = RetryMode.All)
        {
            int attempt = 0;
            while (true)
            {
                // The limiter is awaited before every attempt, retries included, so each retry
                // also consumes a token.
                if (_limiter != null)
                    await _limiter.WaitAsync(ct).ConfigureAwait(false);

                var sw = Stopwatch.StartNew();
                // These are declared outside the try so the catch blocks can log them; they stay
                // null if the failure happens before they are assigned.
                string requestText = null;
                string url = null;
                string method = null;
                try
                {
                    // A new request per loop pass, disposed when the attempt ends.
                    using (HttpRequestMessage request = requestFactory())
                    {
                        method = request.Method.Method;
                        url = request.RequestUri?.ToString();
                        // Request content is read only when a sink exists. PDF, octet-stream and
                        // image content is logged as a placeholder naming the media type instead
                        // of being read.
                        if (_options.LogSink != null && request.Content != null)
                        {
                            string mediaType = request.Content.Headers.ContentType?.MediaType ?? "";
                            bool isFile = mediaType.StartsWith("application/pdf", System.StringComparison.OrdinalIgnoreCase)
                                          || mediaType.StartsWith("application/octet-stream", System.StringComparison.OrdinalIgnoreCase)
                                          || mediaType.StartsWith("image/", System.StringComparison.OrdinalIgnoreCase);
                            requestText = isFile ? "<plik " + mediaType + ">" : await request.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }

                        using (HttpResponseMessage response = await Http.SendAsync(request, ct).ConfigureAwait(false))
                        {
                            int status = (int)response.StatusCode;
                            byte[] bytes = null;
                            string body;
                            // Error statuses are read as text even in binary mode, so callers and
                            // the log see the error body.
                            if (binary && response.IsSuccessStatusCode)
                            {
                                bytes = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                                body = "<binary " + bytes.Length + " bajtow>";
                            }
                            else
                            {
                                body = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            }

                            var result = new ApiResponse { StatusCode = status, Body = body, Bytes = bytes, RetryAfter = ReadRetryAfter(response) };
                            // Every attempt is logged, including those about to be retried.
                            Log(operation, method, url, requestText, status, body, sw.ElapsedMilliseconds, attempt, null);
                            // Example with MaxRetries 3, a 1 s base delay and repeated 503
                            // responses: attempts 0, 1 and 2 wait 1 s, 2 s and 4 s, and attempt 3
                            // returns the 503 response.
                            if (IsRetryable(status, retry) && attempt < _options.MaxRetries)
                            {
                                await _delay(RetryDelay(attempt, result.RetryAfter), ct).ConfigureAwait(false);
                                attempt++;
                                continue;
                            }
                            return result;
                        }
                    }
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    Log(operation, method, url, requestText, null, null, sw.ElapsedMilliseconds, attempt, "timeout");
                    // Under RateLimitOnly or None, the message warns that the operation is not
                    // retried and its effect should be checked on the system side.
                    if (attempt >= _options.MaxRetries || retry != RetryMode.All)
                        throw new ApiTransportException(_clientName + ": przekroczono czas oczekiwania (" + operation + ")" + (retry != RetryMode.All ? " - operacja nie jest ponawiana, sprawdź jej skutek po stronie systemu" : "") );
                }
                catch (HttpRequestException ex)
                {
                    Log(operation, method, url, requestText, null, null, sw.ElapsedMilliseconds, attempt, ex.Message);
                    // Connection errors are retried under both All and RateLimitOnly.
                    if (attempt >= _options.MaxRetries || retry == RetryMode.None)
                        throw new ApiTransportException(_clientName + ": błąd połączenia (" + operation + "): " + Mask(ex.Message), ex);
                }

                // Reached only when a catch block did not throw. No Retry-After is available here,
                // so plain backoff applies.
                await _delay(RetryDelay(attempt, null), ct).ConfigureAwait(false);
                attempt++;
            }
        }

        /// <summary>
        /// 429 is retried under All and RateLimitOnly, and 5xx only under All.
        /// </summary>
        private static bool IsRetryable(int status, RetryMode retry)
        {
            if (retry == RetryMode.None) return false;
            if (status == 429) return true;
            return retry == RetryMode.All && status >= 500 && status <= 599;
        }

        /// <summary>
        /// Example with a 1 s base and a 30 s cap: attempt 2 gives 4000 ms, and attempt 5 gives
        /// 32000 ms, capped to 30000 ms. A Retry-After of 120 s is cut to 30 s, and a zero or
        /// negative value falls back to backoff.
        /// </summary>
        private TimeSpan RetryDelay(int attempt, TimeSpan? retryAfter)
        {
            if (retryAfter.HasValue && retryAfter.Value > TimeSpan.Zero)
                return retryAfter.Value > _options.MaxRetryDelay ? _options.MaxRetryDelay : retryAfter.Value;
            double ms = _options.RetryBaseDelay.TotalMilliseconds * Math.Pow(2, attempt);
            return TimeSpan.FromMilliseconds(Math.Min(ms, _options.MaxRetryDelay.TotalMilliseconds));
        }

        /// <summary>
        /// A relative delta takes precedence. An absolute date is measured against the real UTC
        /// clock rather than the UtcNow option, and a date already past yields null.
        /// </summary>
        private static TimeSpan? ReadRetryAfter(HttpResponseMessage response)
        {
            var ra = response.Headers.RetryAfter;
            if (ra == null) return null;
            if (ra.Delta.HasValue) return ra.Delta.Value;
            if (ra.Date.HasValue)
            {
                var diff = ra.Date.Value - DateTimeOffset.UtcNow;
                if (diff > TimeSpan.Zero) return diff;
            }
            return null;
        }

        /// <summary>
        /// Secrets is invoked on every call, so the current values are masked each time.
        /// </summary>
        protected string Mask(string text) => SecretMasker.Apply(text, _options.Secrets?.Invoke());

        private void Log(string operation, string method, string url, string request, int? status, string response,
            long elapsedMs, int attempt, string error)
        {
            ILogSink sink = _options.LogSink;
            if (sink == null) return;
            try
            {
                // Masking runs before truncation, so a secret is matched whole before the text is
                // cut.
                int max = _options.LogBodyMaxChars;
                sink.Log(new ApiLogEntry
                {
                    Client = _clientName,
                    Operation = operation,
                    Method = method,
                    Url = Mask(url),
                    Request = SecretMasker.Truncate(Mask(request), max),
                    StatusCode = status,
                    Response = SecretMasker.Truncate(Mask(response), max),
                    ElapsedMs = elapsedMs,
                    Attempt = attempt + 1,
                    Error = Mask(error)
                });
            }
            catch
            {
                // logowanie nie może wywracać wywoływacza
            }
        }
    }
}

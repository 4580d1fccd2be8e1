/*
 * Wraps a warehouse system's JSON-over-HTTP API with a client that signs in by itself and maps
 * each endpoint to one async method. Every public method builds a relative path and, through
 * Query, a set of query parameters, then hands them to SendAsync, the one place where HTTP
 * requests are sent. SendAsync first calls EnsureAuthenticatedAsync, which reuses the cached JWT,
 * refreshes it, or logs in again under a semaphore. It then adds the bearer header, serializes the
 * body with nulls left out, and turns any non-success status into a VelnofenApiException. The
 * token, its expiry and the HttpClient are shared by all calls on one instance, which must be
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
    /// <summary>
    /// Klient API Velnofen WMS.
    ///
    /// Zakres:
    ///   - Token        — Token/Authenticate, Token/Refresh (JWT)
    ///   - Assortments  — Get/Assortments, Post/CreateAssortments, Get/AssortmentSetItems,
    ///                    Get/AssortmentsCurrentStock
    ///   - Documents    — Get/Document, Get/Documents, Get/Documents/Statuses,
    ///                    Post/Document/LK/ToRealization
    ///   - NetSuite     — Get/NetSuite/Order/Confirmation, Get/NetSuite/RMA/Confirmation
    ///   - Raporty      — Get/StockReport, Get/UsedShippingCarriersReport
    ///   - Audit        — Post/AuditLog
    ///   - Orders       — tworzenie, wysyłka, aktualizacja, pobieranie zamówień i dokumentów
    ///   - Shipments    — etykiety, statusy, tworzenie i aktualizacja przesyłek
    ///
    /// Nie zawiera logiki biznesowej.
    /// </summary>
    public sealed class VelnofenClient : IDisposable
    {
        /// <summary>Bufor odświeżenia tokenu przed jego wygaśnięciem.</summary>
        private static readonly TimeSpan TokenRefreshBuffer = TimeSpan.FromSeconds(60);

        /// <summary>Odrzucanie null (NullValueHandling = Ignore).</summary>
        private static readonly JsonSerializerSettings RequestSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Created in the constructor with a base address that ends in a slash, so the relative
        /// "api/..." paths resolve beneath it. Disposed in Dispose, together with the handler if
        /// one was passed in.
        /// </summary>
        private readonly HttpClient _http;
        private readonly string _login;
        /// <summary>
        /// Kept for the lifetime of the instance because EnsureAuthenticatedAsync may need to log
        /// in again whenever a refresh fails or no refresh token is held.
        /// </summary>
        private readonly string _password;
        /// <summary>
        /// Guards the token fields. It is released in
        /// EnsureAuthenticatedAsync's finally block and disposed in Dispose.
        /// </summary>
        private readonly SemaphoreSlim _authLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Null until the first successful sign-in. After that it is replaced as a whole object,
        /// never changed field by field, so a reader sees either the old token or the new one.
        /// </summary>
        private VelnofenToken _token;
        /// <summary>
        /// Starts at DateTime.MinValue, but it is only read after a null check on _token, so this
        /// start value never enters the expiry arithmetic.
        /// </summary>
        private DateTime _tokenExpiresUtc = DateTime.MinValue;

        /// <summary>
        /// Opcjonalny hook logowania: (komunikat, poziom) — poziom 0=info, 4=błąd.
        /// </summary>
        public Action<string, int> LogHook { get; set; }

        /// <summary>
        /// Does nothing when LogHook is unset. The levels used in this class are 0 for a successful
        /// sign-in and 4 for transport and HTTP failures.
        /// </summary>
        private void Log(string message, int level = 0)
        {
            LogHook?.Invoke(message, level);
        }

        /// <param name="baseUrl">Bazowy URL WS Velnofen.</param>
        /// <param name="login">UserName JWT</param>
        /// <param name="password">Password JWT</param>
        /// <param name="handler">Opcjonalny HttpMessageHandler (np. do testów bez sieci).</param>
        public VelnofenClient(string baseUrl, string login, string password, HttpMessageHandler handler = null)
        {
            // Whitespace-only values are also rejected, although the exception type is
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(baseUrl)) throw new ArgumentNullException(nameof(baseUrl));
            if (string.IsNullOrWhiteSpace(login)) throw new ArgumentNullException(nameof(login));

            _login = login;
            // A null password is sent as an empty string in the Authenticate body rather than
            // being left out, since RequestSettings drops only null properties.
            _password = password ?? "";

            // Relative URI resolution replaces the last segment of a base that has no trailing
            // slash. With a base ending in "/ws", "api/x" would lose "ws"; with "/ws/" it resolves
            // to "/ws/api/x".
            string normalized = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            // With disposeHandler: true, disposing this client also disposes a handler passed in
            // by a test or caller, so that handler must not be reused afterwards.
            _http = handler != null
                ? new HttpClient(handler, disposeHandler: true) { BaseAddress = new Uri(normalized) }
                : new HttpClient { BaseAddress = new Uri(normalized) };
        }

        public void Dispose()
        {
            // Disposes the HttpClient and then the semaphore. Any call still waiting in
            // EnsureAuthenticatedAsync at that moment would be using disposed objects.
            _http.Dispose();
            _authLock.Dispose();
        }

        // --- token ---------------------------------------------------------

        private async Task EnsureAuthenticatedAsync(CancellationToken ct)
        {
            // The fast path runs without the lock, so calls made while the token is valid never
            // wait. The token counts as usable only until 60 s before its expiry. Example: with
            // Expires at 12:00:00 UTC, the first call at or after 11:59:00 renews it. The null
            // check comes first, so the subtraction is skipped while no token exists.
            if (_token?.AccessToken != null && DateTime.UtcNow < _tokenExpiresUtc - TokenRefreshBuffer)
            {
                return;
            }

            // Placed before the try block on purpose: if cancellation ends the wait, the semaphore
            // was never acquired, and the finally block must not release it.
            await _authLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // re-check after potentially waiting on a concurrent refresh
                if (_token?.AccessToken != null && DateTime.UtcNow < _tokenExpiresUtc - TokenRefreshBuffer)
                {
                    return;
                }

                // Stays null if no refresh token is held or the refresh failed, which sends the
                // code on to a full login.
                VelnofenToken token = null;
                // A refresh is tried only when the previous token carried a non-empty refresh
                // token. On the very first call _token is null, so the code goes straight to
                // Authenticate.
                if (!string.IsNullOrEmpty(_token?.RefreshToken))
                {
                    // A rejected or failed refresh is swallowed on purpose so that the code falls
                    // back to signing in with login and password; only VelnofenApiException is
                    // caught, so cancellation and other errors still propagate.
                    try
                    {
                        // RefreshTokenAsync goes through SendAsync with anonymous: true. Without
                        // that flag SendAsync would call this method again and wait on the
                        // semaphore that is already held here, and it would never return.
                        token = await RefreshTokenAsync(_token.RefreshToken, ct).ConfigureAwait(false);
                    }
                    catch (VelnofenApiException)
                    {
                        token = null;
                    }
                }

                if (token == null)
                {
                    // Any VelnofenApiException from the login itself is not caught here. It
                    // reaches the caller of whichever endpoint method triggered the renewal, after
                    // the finally block has released the lock.
                    token = await AuthenticateAsync(ct).ConfigureAwait(false);
                }

                // Covers an empty response body, for which SendAsync returns null, and a token
                // object that lacks its access token. In both cases the cached fields are left
                // unchanged.
                if (token?.AccessToken == null)
                {
                    throw new VelnofenApiException("Velnofen: logowanie nie zwróciło tokenu.");
                }

                // Both fields are written only after a usable token has arrived, so a failed
                // renewal leaves the previous token and its refresh token in place for the next
                // attempt.
                _token = token;
                // Expires is stored as received and compared with DateTime.UtcNow, so the
                // comparison treats it as a UTC time.
                _tokenExpiresUtc = token.Expires;

                // Runs while the lock is still held, so a LogHook that blocks also holds up every
                // other call waiting to authenticate.
                Log("Velnofen: zalogowano, token ważny do " + token.Expires.ToString("u"));
            }
            finally
            {
                // Runs on every path through the try block: early return, success or exception, so
                // one failed login does not leave the lock held.
                _authLock.Release();
            }
        }

        /// <summary>
        /// anonymous: true keeps this call from recursing into EnsureAuthenticatedAsync. The body
        /// is serialized as {"userName":..., "password":...} using the JsonProperty names on
        /// VelnofenCredentials.
        /// </summary>
        private Task<VelnofenToken> AuthenticateAsync(CancellationToken ct) =>
            SendAsync<VelnofenToken>(HttpMethod.Post, "api/Token/Authenticate",
                new VelnofenCredentials { UserName = _login, Password = _password },
                query: null, anonymous: true, ct: ct);

        /// <summary>
        /// Token/Refresh — refreshtoken pochodzi z poprzedniej odpowiedzi.
        /// </summary>
        private Task<VelnofenToken> RefreshTokenAsync(string refreshToken, CancellationToken ct) =>
            SendAsync<VelnofenToken>(HttpMethod.Post, "api/Token/Refresh", null,
                query: new Dictionary<string, string> { ["refreshtoken"] = refreshToken },
                anonymous: true, ct: ct);

        // --- wysyłanie -----------------------------------------------------

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body,
            IDictionary<string, string> query, bool anonymous = false, CancellationToken ct = default)
        {
            // Authentication happens before the request is built so that the token it stores is
            // already there when the Authorization header is set below.
            if (!anonymous)
            {
                // Anonymous calls skip this step. Only the two token calls pass anonymous: true,
                // and every endpoint method relies on the default of false.
                await EnsureAuthenticatedAsync(ct).ConfigureAwait(false);
            }

            // The request message is disposed when the using block ends, so it and its content are
            // built anew for each call and are never sent twice.
            using (var request = new HttpRequestMessage(method, BuildUrl(path, query)))
            {
                // The token goes on each request, not on the shared HttpClient, whose default
                // headers other requests may be reading at the same time. Once there is a token,
                // every later request from this instance carries it.
                var token = _token;
                // This reads the field once into a local, so the header uses one consistent token
                // even if another thread replaces _token during this call.
                if (token != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                }

                // A null body sends no content at all, not a JSON "null". This is how the GET
                // calls, DeleteOrderAsync and the refresh request go out.
                if (body != null)
                {
                    // Properties that are null are left out of the JSON, but non-nullable values
                    // such as bool false or int 0 are still written.
                    string json = JsonConvert.SerializeObject(body, RequestSettings);
                    // StringContent sets the Content-Type to application/json with a UTF-8
                    // charset.
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                HttpResponseMessage response;
                try
                {
                    // Transport failures and cancellation are all wrapped into
                    // VelnofenApiException with the original as the inner exception. Callers that
                    // need to detect cancellation must inspect InnerException.
                    response = await _http.SendAsync(request, ct).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Logged at level 4 before the wrap, so the hook sees the original exception
                    // message even if a caller later swallows the VelnofenApiException.
                    Log("Velnofen: błąd komunikacji " + method + " " + path + ": " + ex.Message, level: 4);
                    throw new VelnofenApiException(
                        "Velnofen: błąd komunikacji z " + path + ": " + ex.Message, innerException: ex);
                }

                // Left as "" if reading fails. For a success status that leads to default(T), and
                // for an error status to a message with no detail.
                string content = "";
                try
                {
                    // Read as text in both the success and the error case, because the error
                    // branch needs the raw body for problem details and for rawContent.
                    content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                catch
                {
                    // brak body / brak odczytu — pusty content
                }
                finally
                {
                    // Only the status is read from here on, and it stays readable after disposal.
                    response.Dispose();
                }

                // Taken after Dispose, which is fine because the status code is a plain property
                // of the response object and not part of the released content.
                int statusCode = (int)response.StatusCode;
                if (!response.IsSuccessStatusCode)
                {
                    // Stays null when the body is empty, not JSON, or JSON of a different shape.
                    // The message and exception are then built without it.
                    VelnofenProblemDetails problem = null;
                    try
                    {
                        // Example: a 404 with an empty body yields "Velnofen GET
                        // api/Orders/Get/Order/5 -> HTTP 404" with nothing appended after the
                        // status code.
                        problem = string.IsNullOrWhiteSpace(content)
                            ? null
                            : JsonConvert.DeserializeObject<VelnofenProblemDetails>(content);
                    }
                    catch
                    {
                        // body nie jest problem+json
                    }

                    // Detail is preferred over Title. Example: "Velnofen POST
                    // api/Orders/Send/Order -> HTTP 400: <detail>".
                    string message = "Velnofen " + method + " " + path + " -> HTTP " + statusCode
                        + (problem?.Detail != null ? ": " + problem.Detail
                           : problem?.Title != null ? ": " + problem.Title : "");
                    Log(message, level: 4);
                    // rawContent keeps the body even when it is not problem+json, so callers can
                    // still inspect plain-text or HTML error pages.
                    throw new VelnofenApiException(message, statusCode: statusCode, problem: problem, rawContent: content);
                }

                if (string.IsNullOrWhiteSpace(content))
                {
                    // A 2xx response with an empty or whitespace-only body returns null for every
                    // reference type, including the List results, so callers must check for null
                    // rather than expect an empty list.
                    return default(T);
                }

                // Uses Newtonsoft's default settings, not RequestSettings. A body that does not
                // fit T throws Newtonsoft's own exception, which is not wrapped in
                // VelnofenApiException.
                return JsonConvert.DeserializeObject<T>(content);
            }
        }

        /// <summary>
        /// Appends the query string to a relative path. Keys and values are percent-encoded with
        /// Uri.EscapeDataString, so spaces become %20 and "&amp;" or "=" inside values cannot split
        /// parameters.
        /// </summary>
        private static string BuildUrl(string path, IDictionary<string, string> query)
        {
            // Calls made with query: null and a Query built only from null values both return the
            // bare path. The second case reaches the loop but writes no "?".
            if (query == null || query.Count == 0) return path;

            var sb = new StringBuilder(path);
            // The separator depends on how many pairs have been written, not on the loop position,
            // so skipped entries never leave "?&" or a trailing "?".
            char separator = '?';
            foreach (var kv in query)
            {
                // This is how optional arguments vanish from the URL: a null int? becomes a null
                // string in Query and is dropped here. Example: GetDocumentAsync with only
                // orderNumber "A 1" sends location=PL and ordernumber=A%201, with no docids or
                // doctypeids.
                if (kv.Value == null) continue;
                sb.Append(separator)
                    .Append(Uri.EscapeDataString(kv.Key))
                    .Append('=')
                    .Append(Uri.EscapeDataString(kv.Value));
                separator = '&';
            }
            return sb.ToString();
        }

        // ---------------------------------------------------------------------
        // Assortments
        // ---------------------------------------------------------------------

        /// <summary>Get/Assortments.</summary>
        public Task<List<VelnofenAssortment>> GetAssortmentsAsync(
            int? assortmentTypeIds = null, int? warehouseIds = null, string location = "PL",
            CancellationToken ct = default) =>
            SendAsync<List<VelnofenAssortment>>(HttpMethod.Get, "api/Data/Get/Assortments", null,
                Query(("assortmentTypeIds", assortmentTypeIds?.ToString()),
                    ("warehouseIds", warehouseIds?.ToString()),
                    ("location", location)), ct: ct);

        /// <summary>
        /// Post/CreateAssortments — wsadowe tworzenie asortymentów.
        /// </summary>
        public Task<List<VelnofenCreateAssortmentResult>> CreateAssortmentsAsync(
            List<VelnofenCreateAssortment> items, string location = "PL",
            CancellationToken ct = default) =>
            SendAsync<List<VelnofenCreateAssortmentResult>>(HttpMethod.Post, "api/Data/Post/CreateAssortments", items,
                Query(("location", location)), ct: ct);

        /// <summary>Get/AssortmentSetItems.</summary>
        public Task<VelnofenAssortmentSetItems> GetAssortmentSetItemsAsync(
            int? assortmentId = null, string location = "PL", CancellationToken ct = default) =>
            SendAsync<VelnofenAssortmentSetItems>(HttpMethod.Get, "api/Data/Get/AssortmentSetItems", null,
                Query(("assortmentId", assortmentId?.ToString()), ("location", location)), ct: ct);

        /// <summary>Get/AssortmentsCurrentStock.</summary>
        public Task<List<VelnofenAssortmentStock>> GetAssortmentsCurrentStockAsync(
            string assortmentSymbols = null, string warehouseIds = null,
            bool includeEmptyStock = false, string location = "PL", CancellationToken ct = default) =>
            SendAsync<List<VelnofenAssortmentStock>>(HttpMethod.Get, "api/Data/Get/AssortmentsCurrentStock", null,
                Query(("assortmentSymbols", assortmentSymbols),
                    ("warehouseIds", warehouseIds),
                    ("_includeEmptyStock", includeEmptyStock.ToString().ToLowerInvariant()),
                    ("location", location)), ct: ct);

        // ---------------------------------------------------------------------
        // Documents
        // ---------------------------------------------------------------------

        /// <summary>Get/Document.</summary>
        public Task<VelnofenDocument> GetDocumentAsync(
            int? docIds = null, int? docTypeIds = null, string location = "PL", string orderNumber = null,
            CancellationToken ct = default) =>
            SendAsync<VelnofenDocument>(HttpMethod.Get, "api/Data/Get/Document", null,
                Query(("docids", docIds?.ToString()),
                    ("doctypeids", docTypeIds?.ToString()),
                    ("location", location),
                    ("ordernumber", orderNumber)), ct: ct);

        /// <summary>Get/Documents.</summary>
        public Task<List<VelnofenDocument>> GetDocumentsAsync(
            int? docTypeIds = null, int? statusIds = null, string docIds = null,
            string location = "PL", CancellationToken ct = default) =>
            SendAsync<List<VelnofenDocument>>(HttpMethod.Get, "api/Data/Get/Documents", null,
                Query(("doctypeids", docTypeIds?.ToString()),
                    ("statusids", statusIds?.ToString()),
                    ("docids", docIds),
                    ("location", location)), ct: ct);

        /// <summary>Get/Documents/Statuses.</summary>
        public Task<List<VelnofenDocument>> GetDocumentsStatusesAsync(
            int? docTypeIds = null, int? statusIds = null, DateTime? dateFrom = null, DateTime? dateTo = null,
            int? dateTypeId = null, string docIds = null, string location = "PL", CancellationToken ct = default) =>
            SendAsync<List<VelnofenDocument>>(HttpMethod.Get, "api/Data/Get/Documents/Statuses", null,
                Query(("doctypeids", docTypeIds?.ToString()),
                    ("statusids", statusIds?.ToString()),
                    ("dateFrom", dateFrom?.ToString("o")),
                    ("dateTo", dateTo?.ToString("o")),
                    ("dateTypeId", dateTypeId?.ToString()),
                    ("docids", docIds),
                    ("location", location)), ct: ct);

        /// <summary>
        /// Post/Document/LK/ToRealization — przekazanie dokumentu do realizacji.
        /// </summary>
        public Task SendDocumentToRealizationAsync(VelnofenZoneCompletionWorkflow workflow,
            int? docId = null, string location = "PL", CancellationToken ct = default) =>
            SendAsync<object>(HttpMethod.Post, "api/Data/Post/Document/LK/ToRealization", workflow,
                Query(("docid", docId?.ToString()), ("location", location)), ct: ct);

        // ---------------------------------------------------------------------
        // Reports / NetSuite / Audit
        // ---------------------------------------------------------------------

        /// <summary>
        /// Get/StockReport — <paramref name="report"/> trafia do parametru zapytania "report".
        /// </summary>
        public Task<List<VelnofenStockByLocation>> GetStockReportAsync(string report,
            string location = "PL", CancellationToken ct = default) =>
            SendAsync<List<VelnofenStockByLocation>>(HttpMethod.Get, "api/Data/Get/StockReport", null,
                Query(("report", report), ("location", location)), ct: ct);

        /// <summary>
        /// Get/UsedShippingCarriersReport — <paramref name="report"/> trafia do parametru zapytania "report".
        /// </summary>
        public Task<List<VelnofenStockByLocation>> GetUsedShippingCarriersReportAsync(string report,
            string location = "PL", CancellationToken ct = default) =>
            SendAsync<List<VelnofenStockByLocation>>(HttpMethod.Get, "api/Data/Get/UsedShippingCarriersReport", null,
                Query(("report", report), ("location", location)), ct: ct);

        /// <summary>Get/NetSuite/Order/Confirmation.</summary>
        public Task<VelnofenNetSuiteOrderConfirmation> GetNetSuiteOrderConfirmationAsync(
            int? espId = null, string netSuiteToken = null, CancellationToken ct = default) =>
            SendAsync<VelnofenNetSuiteOrderConfirmation>(HttpMethod.Get, "api/Data/Get/NetSuite/Order/Confirmation", null,
                Query(("Espid", espId?.ToString()), ("NetSuiteToken", netSuiteToken)), ct: ct);

        /// <summary>Get/NetSuite/RMA/Confirmation.</summary>
        public Task<VelnofenNetSuiteRmaConfirmation> GetNetSuiteRmaConfirmationAsync(
            int? espOrderId = null, string netSuiteToken = null, CancellationToken ct = default) =>
            SendAsync<VelnofenNetSuiteRmaConfirmation>(HttpMethod.Get, "api/Data/Get/NetSuite/RMA/Confirmation", null,
                Query(("EspOrderid", espOrderId?.ToString()), ("NetSuiteToken", netSuiteToken)), ct: ct);

        /// <summary>
        /// Post/AuditLog — <paramref name="payload"/> jest wysyłany bez weryfikacji.
        /// </summary>
        public Task PostAuditLogAsync(object payload = null, CancellationToken ct = default) =>
            SendAsync<object>(HttpMethod.Post, "api/Data/Post/AuditLog", payload, query: null, ct: ct);

        // ---------------------------------------------------------------------
        // Orders
        // ---------------------------------------------------------------------

        /// <summary>Post/Create/Order.</summary>
        public Task<List<VelnofenOrder>> CreateOrderAsync(List<VelnofenOrder> orders,
            bool sendToWms = false, string location = "PL", CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrder>>(HttpMethod.Post, "api/Orders/Create/Order", orders,
                Query(("sendToWMS", sendToWms.ToString().ToLowerInvariant()),
                    ("location", location)), ct: ct);

        /// <summary>Post/Send/Order.</summary>
        public Task<List<VelnofenOrder>> SendOrderAsync(List<VelnofenOrder> orders,
            string location = "PL", CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrder>>(HttpMethod.Post, "api/Orders/Send/Order", orders,
                Query(("location", location)), ct: ct);

        /// <summary>Delete/Delete/Order/{id}.</summary>
        public Task DeleteOrderAsync(int id, CancellationToken ct = default) =>
            SendAsync<object>(HttpMethod.Delete, "api/Orders/Delete/Order/" + id, null, query: null, ct: ct);

        /// <summary>
        /// Put/Update/Order — pełna aktualizacja.
        /// </summary>
        public Task<List<VelnofenOrder>> UpdateOrderAsync(VelnofenOrder order, CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrder>>(HttpMethod.Put, "api/Orders/Update/Order", order, query: null, ct: ct);

        /// <summary>
        /// Post/Update/Order/ex/{deviceId}.
        /// </summary>
        public Task<List<VelnofenOrder>> UpdateOrderExAsync(string deviceId, VelnofenWebhookStatus status,
            CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrder>>(HttpMethod.Post,
                "api/Orders/Update/Order/ex/" + Uri.EscapeDataString(deviceId), status, query: null, ct: ct);

        /// <summary>Get/Get/Order/{id}.</summary>
        public Task<List<VelnofenOrder>> GetOrderAsync(int id, CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrder>>(HttpMethod.Get, "api/Orders/Get/Order/" + id, null, query: null, ct: ct);

        /// <summary>
        /// Post/Get/Orders — <paramref name="filter"/> jest wysyłany jako treść żądania
        /// (pusty filtr, gdy nie podano).
        /// </summary>
        public Task<List<VelnofenOrder>> GetOrdersAsync(VelnofenOrder filter = null,
            DateTime? dateFrom = null, DateTime? dateTo = null,
            bool selectFeniksErrors = false, bool getEspOrderLines = true, CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrder>>(HttpMethod.Post, "api/Orders/Get/Orders", filter ?? new VelnofenOrder(),
                Query(("datefrom", dateFrom?.ToString("o")),
                    ("dateto", dateTo?.ToString("o")),
                    ("selectFeniksErrors", selectFeniksErrors.ToString().ToLowerInvariant()),
                    ("GetEspOrderLines", getEspOrderLines.ToString().ToLowerInvariant())), ct: ct);

        /// <summary>Post/Get/Orders/Sql.</summary>
        public Task<List<VelnofenOrder>> GetOrdersSqlAsync(VelnofenOrder filter = null, bool getEspOrderLines = true,
            CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrder>>(HttpMethod.Post, "api/Orders/Get/Orders/Sql", filter ?? new VelnofenOrder(),
                Query(("GetEspOrderLines", getEspOrderLines.ToString().ToLowerInvariant())), ct: ct);

        /// <summary>Get/Get/OrderDocumentsByOrderId/{id}.</summary>
        public Task<List<VelnofenOrderDocument>> GetOrderDocumentsByOrderIdAsync(int id, CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrderDocument>>(HttpMethod.Get, "api/Orders/Get/OrderDocumentsByOrderId/" + id,
                null, query: null, ct: ct);

        /// <summary>Get/Get/OrderDocumentsByDocID/{id}.</summary>
        public Task<List<VelnofenOrderDocument>> GetOrderDocumentsByDocIdAsync(int id, CancellationToken ct = default) =>
            SendAsync<List<VelnofenOrderDocument>>(HttpMethod.Get, "api/Orders/Get/OrderDocumentsByDocID/" + id,
                null, query: null, ct: ct);

        /// <summary>Post/Create/OrderDocuments.</summary>
        public Task<VelnofenOrderDocumentResult> CreateOrderDocumentsAsync(List<VelnofenOrderDocument> documents,
            bool createFile = true, CancellationToken ct = default) =>
            SendAsync<VelnofenOrderDocumentResult>(HttpMethod.Post, "api/Orders/Create/OrderDocuments", documents,
                Query(("createfile", createFile.ToString().ToLowerInvariant())), ct: ct);

        // ---------------------------------------------------------------------
        // Shipments
        // ---------------------------------------------------------------------

        /// <summary>Get/GetLabelAsync/{id}.</summary>
        public Task<VelnofenShipmentLabel> GetShipmentLabelAsync(int id, CancellationToken ct = default) =>
            SendAsync<VelnofenShipmentLabel>(HttpMethod.Get, "api/Shipments/GetLabelAsync/" + id, null, query: null, ct: ct);

        /// <summary>Get/Get/Shipment/Status/{id}.</summary>
        public Task<VelnofenShipmentStatus> GetShipmentStatusAsync(int id, CancellationToken ct = default) =>
            SendAsync<VelnofenShipmentStatus>(HttpMethod.Get, "api/Shipments/Get/Shipment/Status/" + id, null, query: null, ct: ct);

        /// <summary>Get/Get/Shipment/Status — wyszukiwanie po Order_number.</summary>
        public Task<VelnofenShipmentStatus> GetLatestShipmentStatusByOrderNumberAsync(string orderNumber,
            CancellationToken ct = default) =>
            SendAsync<VelnofenShipmentStatus>(HttpMethod.Get, "api/Shipments/Get/Shipment/Status", null,
                Query(("Order_number", orderNumber)), ct: ct);

        /// <summary>Post/Create.</summary>
        public Task<List<VelnofenShipment>> CreateShipmentAsync(VelnofenShipmentRequest request,
            CancellationToken ct = default) =>
            SendAsync<List<VelnofenShipment>>(HttpMethod.Post, "api/Shipments/Create", request, query: null, ct: ct);

        /// <summary>Post/Create/Return/Order.</summary>
        public Task<List<VelnofenShipment>> CreateReturnOrderShipmentAsync(VelnofenOrder order, CancellationToken ct = default) =>
            SendAsync<List<VelnofenShipment>>(HttpMethod.Post, "api/Shipments/Create/Return/Order", order, query: null, ct: ct);

        /// <summary>Post/Get/Shipments/Sql.</summary>
        public Task<List<VelnofenShipmentQueryResult>> GetShipmentsSqlAsync(VelnofenShipmentQueryResult filter,
            bool getDocJson = false, CancellationToken ct = default) =>
            SendAsync<List<VelnofenShipmentQueryResult>>(HttpMethod.Post, "api/Shipments/Get/Shipments/Sql", filter,
                Query(("GetDocJson", getDocJson.ToString().ToLowerInvariant())), ct: ct);

        /// <summary>Post/Update.</summary>
        public Task<List<VelnofenShipment>> UpdateShipmentAsync(VelnofenShipmentUpdate update,
            CancellationToken ct = default) =>
            SendAsync<List<VelnofenShipment>>(HttpMethod.Post, "api/Shipments/Update", update, query: null, ct: ct);

        /// <summary>Post/Sent/ShipmentMonitoringReport.</summary>
        public Task<string> SendShipmentMonitoringReportAsync(VelnofenShipmentMonitoringReportQuery query,
            CancellationToken ct = default) =>
            SendAsync<string>(HttpMethod.Post, "api/Shipments/Sent/ShipmentMonitoringReport", query, query: null, ct: ct);

        /// <summary>
        /// Turns (key, value) pairs into the dictionary that BuildUrl reads. Null values are kept
        /// here on purpose and filtered out later by BuildUrl.
        /// </summary>
        private static IDictionary<string, string> Query(params (string Key, string Value)[] items)
        {
            var d = new Dictionary<string, string>();
            // The indexer overwrites, so if the same key appears twice the later value wins and
            // only one parameter is sent.
            foreach (var (k, v) in items) d[k] = v;
            return d;
        }
    }

    // --- DTO: Auth ---

    /// <summary>Dane logowania (UserName, Password).</summary>
    public class VelnofenCredentials
    {
        /// <summary>
        /// The JSON names match the body that AuthenticateAsync posts to Token/Authenticate.
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }

    /// <summary>Token dostępu JWT wraz z tokenem odświeżania.</summary>
    public class VelnofenToken
    {
        /// <summary>
        /// Sent as the Bearer value on authenticated requests. A null value here makes
        /// EnsureAuthenticatedAsync treat the client as not logged in.
        /// </summary>
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Not read by the client; the refresh timing depends on Expires alone.
        /// </summary>
        [JsonProperty("created")]
        public DateTime Created { get; set; }

        /// <summary>
        /// Copied into _tokenExpiresUtc and renewed 60 s before this moment. If the property is
        /// missing from the response, it keeps the default DateTime value.
        /// </summary>
        [JsonProperty("expires")]
        public DateTime Expires { get; set; }

        /// <summary>
        /// A null or empty value makes the next renewal skip Token/Refresh and log in again with
        /// the stored login and password.
        /// </summary>
        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }
    }

    /// <summary>Opis błędu (problem+json).</summary>
    public class VelnofenProblemDetails
    {
        /// <summary>
        /// Filled only when an error body parses as this shape. It is then passed to
        /// VelnofenApiException together with the numeric HTTP status.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Nullable because an error body may leave it out. The exception message uses the HTTP
        /// response status, not this field.
        /// </summary>
        [JsonProperty("status")]
        public int? Status { get; set; }

        /// <summary>
        /// When present, this value follows the status code in the exception message and takes
        /// precedence over Title.
        /// </summary>
        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("instance")]
        public string Instance { get; set; }
    }

    // --- DTO: Assortments ---

    public class VelnofenTrackDefinition
    {
        /// <summary>
        /// Every flag is a non-nullable bool, so a field missing from a response reads as false,
        /// and a serialized instance always writes every flag.
        /// </summary>
        [JsonProperty("isRequired")]
        public bool IsRequired { get; set; }

        [JsonProperty("isScanable")]
        public bool IsScanable { get; set; }

        [JsonProperty("isUnique")]
        public bool IsUnique { get; set; }

        [JsonProperty("isMixingInFormingAllowed")]
        public bool IsMixingInFormingAllowed { get; set; }

        [JsonProperty("isMixingInStoringAllowed")]
        public bool IsMixingInStoringAllowed { get; set; }

        [JsonProperty("isMixingInPickingAllowed")]
        public bool IsMixingInPickingAllowed { get; set; }

        [JsonProperty("isMixingInDespatchingAllowed")]
        public bool IsMixingInDespatchingAllowed { get; set; }

        [JsonProperty("isChoiceOfExistingValuesBlockedInInboundProcesses")]
        public bool IsChoiceOfExistingValuesBlockedInInboundProcesses { get; set; }

        [JsonProperty("isChoiceOfExistingValuesBlockedInDespatchProcesses")]
        public bool IsChoiceOfExistingValuesBlockedInDespatchProcesses { get; set; }

        [JsonProperty("isDayInputBlocked")]
        public bool IsDayInputBlocked { get; set; }

        /// <summary>
        /// The int fill-mode values are kept as numbers with no mapping in this code; a missing
        /// field becomes 0.
        /// </summary>
        [JsonProperty("blockedDayFillMode")]
        public int BlockedDayFillMode { get; set; }

        [JsonProperty("isMonthInputBlocked")]
        public bool IsMonthInputBlocked { get; set; }

        [JsonProperty("blockedMonthFillMode")]
        public int BlockedMonthFillMode { get; set; }
    }

    /// <summary>
    /// Every property is a string, including the weight and the Is... flag, so values are held as
    /// received text and no numeric or boolean conversion happens here.
    /// </summary>
    public class VelnofenAssortment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("symbol")]
        public string Symbol { get; set; }

        [JsonProperty("additionalSymbol")]
        public string AdditionalSymbol { get; set; }

        [JsonProperty("assortmentGroupName")]
        public string AssortmentGroupName { get; set; }

        [JsonProperty("assortmentTypeName")]
        public string AssortmentTypeName { get; set; }

        [JsonProperty("barcodeCode")]
        public string BarcodeCode { get; set; }

        /// <summary>
        /// Held as text; any arithmetic needs an explicit parse with a chosen culture.
        /// </summary>
        [JsonProperty("dimensionWeightGross")]
        public string DimensionWeightGross { get; set; }

        /// <summary>
        /// A string despite the Is... prefix, so a condition on it must compare text and cannot use
        /// it directly as a bool.
        /// </summary>
        [JsonProperty("isSetItemsDespatchAllowedWhenSetNotAvailable")]
        public string IsSetItemsDespatchAllowedWhenSetNotAvailable { get; set; }
    }
}

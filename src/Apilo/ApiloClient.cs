/*
 * Calls the Apilo REST API with a Bearer access token that is obtained and renewed through
 * auth/token and kept both in memory and in an ITokenStore. Domain calls go through RequestAsync
 * or DownloadAsync into ExecuteAsync, which asks GetAccessTokenAsync for a token, builds the
 * address with BuildUri and sends through the base class's SendAsync; on a first HTTP 401 it loops
 * once with a forced refresh. GetAccessTokenAsync lets one caller at a time renew behind _authLock
 * and tries, in order, the cached token, the stored token, the refresh token (re-reading the store
 * once if the refresh is rejected) and finally the saved authorization code. Paged readers walk
 * offset/limit pages and stop on a short page or on a page that adds no unseen ids. Failed
 * responses become ApiloApiException with a masked body, and running out of token sources becomes
 * ApiloAuthException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IntegrationClients.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IntegrationClients.Apilo
{
    /// <summary>
    /// Klient Apilo REST API z autoryzacją OAuth 2 ("authorization_code" i "refresh_token").
    ///
    /// Jednorazowy <c>authorizationCode</c> jest wymieniany w <c>auth/token</c> na parę
    /// AccessToken + RefreshToken. Klient utrzymuje tokeny w magazynie <see cref="ITokenStore"/>
    /// i odświeża Access z wyprzedzeniem <see cref="ApiloClientOptions.AccessRefreshMargin"/>.
    /// Przy HTTP 401 wymuszane jest odświeżenie i jedna powtórka requestu.
    /// </summary>
    public sealed class ApiloClient : ApiClientBase
    {
        /// <summary>Maksymalny rozmiar strony list w Apilo (<c>limit=512</c>).</summary>
        public const int MaxPageSize = 512;

        /// <summary>Klucz słownika dokumentów Apilo (<c>GET api/orders/documents/map/</c>) dla faktur PDF.</summary>
        private const string DocumentTypeInvoiceKey = "E_INVOICE";

        private readonly ApiloClientOptions _opts;
        private readonly ITokenStore _store;
        private readonly Uri _baseUri;

        /// <summary>
        /// Current token set of this instance, read without the lock on the fast path of
        /// GetAccessTokenAsync and assigned only while _authLock is held.
        /// </summary>
        private TokenSet _tokens;
        /// <summary>
        /// Moment of the last successful auth/token call, set after the new set is saved;
        /// OdswiezonoNiedawno compares it with MinOdstepWymuszonegoOdswiezenia to decide whether a
        /// 401 justifies another refresh.
        /// </summary>
        private DateTime? _ostatnieOdswiezenieUtc;

        /// <summary>
        /// A semaphore with one slot acts as an async mutex, so within this instance only one
        /// caller at a time loads, refreshes or exchanges tokens.
        /// </summary>
        private readonly SemaphoreSlim _authLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Prepare runs inside the base constructor call, before this body, so null options fail
        /// there with ArgumentNullException; BaseUrl and ClientId are checked only afterwards.
        /// </summary>
        public ApiloClient(ApiloClientOptions options, ITokenStore tokenStore, HttpMessageHandler handler = null)
            : base("Apilo", handler, Prepare(options))
        {
            _opts = options;
            _store = tokenStore ?? throw new ArgumentNullException(nameof(tokenStore));
            if (string.IsNullOrWhiteSpace(options.BaseUrl)) throw new ArgumentException("Brak BaseUrl Apilo.", nameof(options));
            if (string.IsNullOrWhiteSpace(options.ClientId)) throw new ArgumentException("Brak ClientId Apilo.", nameof(options));
            // Trimmed so that surrounding spaces do not end up in the base address.
            var b = options.BaseUrl.Trim();
            _baseUri = new Uri(b.EndsWith("/") ? b : b + "/");
        }

        /// <summary>
        /// Changes the passed options object itself, replacing its Secrets delegate so that the
        /// client secret is masked together with the caller's own secrets, and returns the same
        /// instance for the base constructor.
        /// </summary>
        private static ApiloClientOptions Prepare(ApiloClientOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            // Sekret klienta dołączamy do sekretów maskowanych w logach, obok sekretów podanych przez wywołującego.
            var userSecrets = options.Secrets;
            // The earlier delegate was captured in userSecrets before this assignment; reading
            // options.Secrets inside the new lambda would call the lambda itself.
            options.Secrets = () =>
            {
                // The client secret comes first in the list, followed by whatever the earlier
                // delegate returns.
                var secrets = new List<string> { options.ClientSecret };
                if (userSecrets != null) secrets.AddRange(userSecrets());
                return secrets;
            };
            return options;
        }

        /// <summary>
        /// Uses options.UtcClock when it is set, otherwise DateTime.UtcNow; the clock is read again
        /// on every access.
        /// </summary>
        private DateTime UtcNow => (_opts.UtcClock ?? (() => DateTime.UtcNow))();

        /// <summary>
        /// A token with no expiry counts as valid; with an expiry it must be later than now plus
        /// the margin. With the default margin of one day, a token expiring at 10:00 stops counting
        /// as valid at 10:00 one day earlier.
        /// </summary>
        private bool AccessValid(TokenSet t) =>
            t != null && !string.IsNullOrEmpty(t.AccessToken) &&
            (!t.AccessExpiresUtc.HasValue || t.AccessExpiresUtc.Value - _opts.AccessRefreshMargin > UtcNow);

        /// <summary>
        /// Unlike the access check there is no margin here: a refresh token counts as usable until
        /// its exact expiry, or indefinitely if none is given.
        /// </summary>
        private bool RefreshUsable(TokenSet t) =>
            t != null && !string.IsNullOrEmpty(t.RefreshToken) &&
            (!t.RefreshExpiresUtc.HasValue || t.RefreshExpiresUtc.Value > UtcNow);

        /// <summary>
        /// Zwraca ważny AccessToken. Najpierw sprawdza stan w pamięci i w magazynie; gdy nie ma
        /// ważnego tokenu, odświeża go refresh tokenem, a w ostateczności wymienia kod autoryzacyjny.
        /// Nowy zestaw trafia do magazynu. Wymuszone odświeżenie pomija token, który w pamięci
        /// zastąpił już odrzucony <paramref name="rejected"/>.
        /// </summary>
        private async Task<string> GetAccessTokenAsync(bool forceRefresh, string rejected, CancellationToken ct)
        {
            // Fast path without the lock, taken only when no refresh is forced and the in-memory
            // token is valid.
            if (!forceRefresh && AccessValid(_tokens)) return _tokens.AccessToken;

            // If ct is cancelled while waiting, WaitAsync throws before the try block, so the
            // finally block never releases a slot that was not taken.
            await _authLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Checked again under the lock, because a caller that was waiting may find the
                // token already renewed by the one before it, also after a 401 for the old token.
                if ((!forceRefresh || _tokens?.AccessToken != rejected) && AccessValid(_tokens)) return _tokens.AccessToken;

                // The store is read on each pass through the lock, so tokens written by another
                // instance or process are picked up here.
                var stored = _store.Load();
                // A stored token is accepted only for an ordinary request; a forced refresh skips
                // it and renews.
                if (stored != null && !forceRefresh && AccessValid(stored))
                {
                    _tokens = stored;
                    return stored.AccessToken;
                }

                // Picks between the store and memory, so the refresh below starts from the most
                // recent set either of them holds.
                var current = NowszyZestaw(stored, _tokens);
                TokenSet fresh = null;
                Exception refreshError = null;

                if (RefreshUsable(current))
                {
                    try
                    {
                        // Only ApiloApiException with status 400, 401 or 403 is caught below;
                        // other statuses such as 500 and other exception types leave the method,
                        // skipping the authorization code step, while the finally block still
                        // releases the lock.
                        fresh = await RequestTokenAsync("refresh_token", current.RefreshToken, ct).ConfigureAwait(false);
                    }
                    catch (ApiloApiException ex) when (ex.HttpStatus == 400
                                                       || ex.HttpStatus == 401
                                                       || ex.HttpStatus == 403) // refresh odrzucony
                    {
                        refreshError = ex;
                        // Inny proces mógł właśnie zamienić tokeny w magazynie — wtedy powtórka
                        // na świeżym refresh tokenie może się powieść.
                        var reloaded = _store.Load();
                        // A second refresh is tried only when the store now holds a different,
                        // non-empty refresh token; the same rejected token is not sent again.
                        if (reloaded != null && !string.IsNullOrEmpty(reloaded.RefreshToken) &&
                            reloaded.RefreshToken != current.RefreshToken)
                        {
                            try
                            {
                                fresh = await RequestTokenAsync("refresh_token", reloaded.RefreshToken, ct).ConfigureAwait(false);
                                // A successful second attempt clears the first error, so that
                                // error is not reported as the cause later.
                                refreshError = null;
                            }
                            catch (ApiloApiException inner)
                            {
                                // Any ApiloApiException from the second attempt is kept, whatever
                                // its status.
                                refreshError = inner;
                            }
                            // The reloaded set becomes the base, so the authorization code check
                            // below reads AuthCode from it rather than from the rejected set.
                            current = reloaded;
                        }
                    }
                }

                // The authorization code is used only when no refresh produced tokens, either
                // because the refresh token was missing or expired, or because it was rejected.
                if (fresh == null && current != null && !string.IsNullOrEmpty(current.AuthCode))
                {
                    try
                    {
                        fresh = await RequestTokenAsync("authorization_code", current.AuthCode, ct).ConfigureAwait(false);
                    }
                    catch (ApiloApiException ex)
                    {
                        // An error from the code exchange replaces any refresh error as the
                        // reported cause.
                        refreshError = ex;
                    }
                }

                // Raised when every source has failed; the inner exception is the last
                // ApiloApiException, or null if no token request was made.
                if (fresh == null)
                    throw new ApiloAuthException("Apilo: konto nie ma ważnych tokenów " +
                        "(refresh wygasł lub został unieważniony, brak kodu autoryzacyjnego). " +
                        "Wygeneruj nowy kod autoryzacyjny w panelu Apilo i zapisz go na koncie.",
                        refreshError);

                // Saved before memory is updated: if Save throws, the exception leaves the method
                // and _tokens and the refresh time keep their old values.
                _store.Save(fresh);
                _tokens = fresh;
                // Marks the refresh time that ExecuteAsync uses to stop repeated forced refreshes
                // within a short interval.
                _ostatnieOdswiezenieUtc = UtcNow;
                return fresh.AccessToken;
            }
            finally
            {
                _authLock.Release();
            }
        }

        /// <summary>
        /// Wybiera zestaw tokenów z nowszym <see cref="TokenSet.AccessExpiresUtc"/>. Przy tym samym
        /// refresh tokenie wygrywa stan w pamięci.
        /// </summary>
        private static TokenSet NowszyZestaw(TokenSet magazyn, TokenSet pamiec)
        {
            // A missing side gives way to the other; if both are null the result is null, and
            // RefreshUsable then rejects it.
            if (magazyn == null) return pamiec;
            if (pamiec == null) return magazyn;
            // The same refresh token means both sides come from one grant, and memory is
            // preferred.
            if (string.Equals(magazyn.RefreshToken, pamiec.RefreshToken, StringComparison.Ordinal)) return pamiec;
            // A missing expiry counts as DateTime.MinValue, so a set with a known expiry wins over
            // one without.
            var am = magazyn.AccessExpiresUtc ?? DateTime.MinValue;
            var ap = pamiec.AccessExpiresUtc ?? DateTime.MinValue;
            // Strictly greater wins; on equal expiry times the in-memory set is returned.
            return am > ap ? magazyn : pamiec;
        }

        /// <summary>
        /// Wywołanie <c>auth/token</c> klienta — tylko przy wymianie authorization_code
        /// i przy odświeżaniu, nie przy zwykłych requestach. Ponawiane tylko przy limicie requestów.
        /// </summary>
        private async Task<TokenSet> RequestTokenAsync(string grantType, string token, CancellationToken ct)
        {
            // Basic credentials are the Base64 form of the UTF-8 bytes of "ClientId:ClientSecret".
            var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(_opts.ClientId + ":" + _opts.ClientSecret));
            // The JSON body is {"grantType": ..., "token": ...}, where token holds the refresh
            // token or the authorization code, depending on grantType.
            var json = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["grantType"] = grantType,
                ["token"] = token,
            });

            // SendAsync receives a factory rather than a ready message, because an
            // HttpRequestMessage cannot be sent twice; each attempt gets a fresh request with the
            // same JSON and header.
            var response = await SendAsync("auth/token (" + grantType + ")",
                () =>
                {
                    var req = new HttpRequestMessage(HttpMethod.Post, new Uri(_baseUri, "auth/token/"))
                    {
                        Content = new StringContent(json, Encoding.UTF8, "application/json")
                    };
                    req.Headers.Authorization = new AuthenticationHeaderValue("Basic", basic);
                    req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    return req;
                }, ct, retry: RetryMode.RateLimitOnly).ConfigureAwait(false);

            // The failure keeps its HTTP status, which the catch filter in GetAccessTokenAsync
            // tests to tell a rejected refresh from other errors.
            if (!response.IsSuccess) throw ToApiException("auth/token (" + grantType + ")", response);

            JObject obj;
            // A body that is not a JSON object is turned into ApiloApiException, so callers in
            // GetAccessTokenAsync handle it like any other failed token response.
            try { obj = JObject.Parse(response.Body); }
            catch (JsonException) { throw new ApiloApiException("auth/token", response.StatusCode, "odpowiedź nie jest poprawnym JSON-em", null); }

            var access = (string)obj["accessToken"];
            // The body is masked before it is put on the exception, since a token response can
            // carry secrets.
            if (string.IsNullOrEmpty(access)) throw new ApiloApiException("auth/token", response.StatusCode, "odpowiedź nie zawiera accessToken", Mask(response.Body));

            // AuthCode is left null in the new set, so after a successful exchange the stored
            // authorization code is no longer kept with the tokens.
            return new TokenSet
            {
                AccessToken = access,
                AccessExpiresUtc = ParseDate(obj["accessTokenExpireAt"]),
                RefreshToken = (string)obj["refreshToken"],
                RefreshExpiresUtc = ParseDate(obj["refreshTokenExpireAt"]),
                AuthCode = null,
            };
        }

        /// <summary>
        /// Returns null for a missing property or JSON null. A value that is already a JSON date is
        /// converted to UTC. A string is parsed with the invariant culture, a string without an
        /// offset is read as local time, and a string that cannot be parsed gives null.
        /// </summary>
        private static DateTime? ParseDate(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null) return null;
            if (value.Type == JTokenType.Date) return ((DateTime)value).ToUniversalTime();
            var s = (string)value;
            return DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dt)
                ? (DateTime?)dt.UtcDateTime
                : null;
        }

        // ------------------------------------------------------------ wywołania domenowe

        /// <summary>GET z deserializacją odpowiedzi do <typeparamref name="T"/>.</summary>
        public Task<T> GetAsync<T>(string path, IDictionary<string, string> query = null, CancellationToken ct = default)
            => RequestAsync<T>(HttpMethod.Get, path, query, null, ct);

        public Task<T> PostAsync<T>(string path, object body, CancellationToken ct = default)
            => RequestAsync<T>(HttpMethod.Post, path, null, body, ct);

        public Task<T> PutAsync<T>(string path, object body, CancellationToken ct = default)
            => RequestAsync<T>(HttpMethod.Put, path, null, body, ct);

        /// <summary>
        /// The PATCH method is created by name.
        /// </summary>
        public Task<T> PatchAsync<T>(string path, object body, CancellationToken ct = default)
            => RequestAsync<T>(new HttpMethod("PATCH"), path, null, body, ct);

        /// <summary>
        /// DELETE is sent without a body; the response is still deserialized to T when it has one.
        /// </summary>
        public Task<T> DeleteAsync<T>(string path, CancellationToken ct = default)
            => RequestAsync<T>(HttpMethod.Delete, path, null, null, ct);

        /// <summary>Pobranie binarne (media faktur, PDF-y) — zwraca surowe bajty.</summary>
        public async Task<byte[]> DownloadAsync(string path, CancellationToken ct = default)
        {
            // No query and no content; binary: true asks SendAsync for raw bytes, and a missing
            // byte array becomes an empty one.
            var response = await ExecuteAsync(HttpMethod.Get, path, null, () => null, binary: true, ct).ConfigureAwait(false);
            return response.Bytes ?? new byte[0];
        }

        /// <summary>Dane konta (<c>api/whoami/</c>) — test połączenia.</summary>
        public async Task<ApiloWhoAmI> WhoAmIAsync(CancellationToken ct = default)
        {
            // Apilo wraps this response in a content envelope; an empty body gives a null envelope
            // and therefore a null result.
            var envelope = await GetAsync<ApiloContentEnvelope<ApiloWhoAmI>>("api/whoami/", null, ct).ConfigureAwait(false);
            return envelope?.Content;
        }

        public Task<List<ApiloMapItem>> GetStatusMapAsync(CancellationToken ct = default) => GetMapAsync("api/orders/status/map/", ct);

        public Task<List<ApiloMapItem>> GetPaymentTypeMapAsync(CancellationToken ct = default) => GetMapAsync("api/orders/payment/map/", ct);

        public Task<List<ApiloMapItem>> GetCarrierMapAsync(CancellationToken ct = default) => GetMapAsync("api/orders/carrier/map/", ct);

        public Task<List<ApiloMapItem>> GetCarrierAccountMapAsync(CancellationToken ct = default) => GetMapAsync("api/orders/carrier-account/map/", ct);

        public Task<List<ApiloMapItem>> GetPlatformMapAsync(CancellationToken ct = default) => GetMapAsync("api/orders/platform/map/", ct);

        /// <summary>
        /// AddOrderInvoiceAsync uses this dictionary to find the id of the E_INVOICE type.
        /// </summary>
        public Task<List<ApiloMapItem>> GetDocumentTypeMapAsync(CancellationToken ct = default) => GetMapAsync("api/orders/documents/map/", ct);

        private async Task<List<ApiloMapItem>> GetMapAsync(string path, CancellationToken ct)
        {
            // An empty response body gives an empty list instead of null.
            return await GetAsync<List<ApiloMapItem>>(path, null, ct).ConfigureAwait(false) ?? new List<ApiloMapItem>();
        }

        /// <summary>Jedna strona zamówień (<c>api/orders/</c>).</summary>
        public async Task<ApiloOrdersPage> GetOrdersAsync(ApiloOrdersQuery query, CancellationToken ct = default)
        {
            // A null query means the defaults of ApiloOrdersQuery.
            query = query ?? new ApiloOrdersQuery();
            // Checked before any request, so an out-of-range limit never reaches the server.
            if (query.Limit < 1 || query.Limit > MaxPageSize)
                throw new ArgumentOutOfRangeException(nameof(query), "Limit musi mieścić się w zakresie 1.." + MaxPageSize + ".");

            // A null Sort stays in the dictionary, but BuildUri leaves parameters with null values
            // out of the address.
            var q = new Dictionary<string, string>
            {
                ["sort"] = query.Sort,
                ["limit"] = query.Limit.ToString(CultureInfo.InvariantCulture),
                ["offset"] = query.Offset.ToString(CultureInfo.InvariantCulture),
            };
            // Status 0 is treated the same as no status filter.
            if (query.Status.HasValue && query.Status.Value != 0) q["orderStatus"] = query.Status.Value.ToString(CultureInfo.InvariantCulture);
            // Dates are sent with their own offset in ISO form, see Iso.
            if (query.UpdatedAfter.HasValue) q["updatedAfter"] = Iso(query.UpdatedAfter.Value);
            if (query.CreatedAfter.HasValue) q["createdAfter"] = Iso(query.CreatedAfter.Value);
            if (query.OrderedAfter.HasValue) q["orderedAfter"] = Iso(query.OrderedAfter.Value);

            return await GetAsync<ApiloOrdersPage>("api/orders/", q, ct).ConfigureAwait(false) ?? new ApiloOrdersPage();
        }

        /// <summary>Wszystkie zamówienia spełniające zapytanie (kolejne strony, bez duplikatów); <paramref name="maxOrders"/> &gt; 0 ogranicza wynik.</summary>
        public async Task<List<ApiloOrder>> GetAllOrdersAsync(ApiloOrdersQuery query, int maxOrders = 0, CancellationToken ct = default)
        {
            // Works on a clone, so advancing Offset does not change the caller's query object.
            var q = (query ?? new ApiloOrdersQuery()).Clone();
            var result = new List<ApiloOrder>();
            // Order ids already taken; a page that overlaps the previous one contributes only new
            // orders.
            var seen = new HashSet<string>();
            while (true)
            {
                var page = await GetOrdersAsync(q, ct).ConfigureAwait(false);
                // An empty page ends the walk at once.
                if (page.Orders.Count == 0) break;

                var added = 0;
                foreach (var o in page.Orders)
                {
                    if (!seen.Add(o.Id)) continue;
                    result.Add(o);
                    added++;
                }

                // A page shorter than the limit is the last one; a page with no unseen ids ends
                // the loop, so a server that repeats a page cannot make it run forever. With limit
                // 512, a page of 300 orders stops the walk.
                if (page.Orders.Count < q.Limit || added == 0) break;
                // Stops once enough orders have been collected; with maxOrders 600 and limit 512,
                // two full pages bring 1024 orders and the loop ends.
                if (maxOrders > 0 && result.Count >= maxOrders) break;
                // Offset moves by the number of orders the page returned, not by how many of them
                // were new.
                q.Offset += page.Orders.Count;
            }
            // Trims the extra orders of the last page: in the example above it returns the first
            // 600 of the 1024.
            return maxOrders > 0 && result.Count > maxOrders ? result.GetRange(0, maxOrders) : result;
        }

        /// <summary>
        /// The id is escaped as one path segment, so characters such as "/" cannot change the path.
        /// </summary>
        public Task<ApiloOrder> GetOrderAsync(string orderId, CancellationToken ct = default)
            => GetAsync<ApiloOrder>("api/orders/" + Uri.EscapeDataString(orderId) + "/", null, ct);

        /// <summary>Zmiana statusu zamówienia; <c>true</c>, gdy Apilo zgłosi aktualizację.</summary>
        public async Task<bool> UpdateOrderStatusAsync(string orderId, int status, CancellationToken ct = default)
        {
            // The body is {"status": n}.
            var resp = await PutAsync<UpdatesResponse>("api/orders/" + Uri.EscapeDataString(orderId) + "/status/", new { status }, ct).ConfigureAwait(false);
            // Apilo returns the count of updates as a string: "1" gives true, while "0", an empty
            // value or an empty response body give false.
            return resp != null && resp.Updates != "0" && !string.IsNullOrEmpty(resp.Updates);
        }

        /// <summary>
        /// The note is sent as an ApiloOrderNote object carrying type and comment.
        /// </summary>
        public Task<JObject> AddOrderNoteAsync(string orderId, int type, string comment, CancellationToken ct = default)
            => PostAsync<JObject>("api/orders/" + Uri.EscapeDataString(orderId) + "/note/",
                new ApiloOrderNote { Type = type, Comment = comment }, ct);

        /// <summary>Wszystkie przesyłki zamówienia (kolejne strony, bez duplikatów).</summary>
        public async Task<List<ApiloShipment>> GetOrderShipmentsAsync(string orderId, CancellationToken ct = default)
        {
            var all = new List<ApiloShipment>();
            // Shipments are told apart by their integer id.
            var seen = new HashSet<int>();
            var offset = 0;
            while (true)
            {
                var q = new Dictionary<string, string>
                {
                    ["offset"] = offset.ToString(CultureInfo.InvariantCulture),
                    ["limit"] = MaxPageSize.ToString(CultureInfo.InvariantCulture),
                };
                // A blank response becomes an empty page, which ends the loop below.
                var page = await GetAsync<ApiloShipmentsPage>("api/orders/" + Uri.EscapeDataString(orderId) + "/shipment/", q, ct).ConfigureAwait(false)
                           ?? new ApiloShipmentsPage();

                var added = 0;
                foreach (var s in page.List)
                {
                    if (!seen.Add(s.Id)) continue;
                    all.Add(s);
                    added++;
                }

                // Same stop rule as for orders: a page shorter than MaxPageSize or a page with no
                // new ids ends the walk.
                if (page.List.Count < MaxPageSize || added == 0) break;
                offset += page.List.Count;
            }
            return all;
        }

        public Task<ApiloShipment> CreateOrderShipmentAsync(string orderId, ApiloCreateShipmentRequest request, CancellationToken ct = default)
            => PostAsync<ApiloShipment>("api/orders/" + Uri.EscapeDataString(orderId) + "/shipment/", request, ct);

        /// <summary>
        /// Both the order id and the media id are escaped as separate path segments.
        /// </summary>
        public Task<byte[]> DownloadOrderMediaAsync(string orderId, string mediaId, CancellationToken ct = default)
            => DownloadAsync("api/orders/" + Uri.EscapeDataString(orderId) + "/media/" + Uri.EscapeDataString(mediaId) + "/", ct);

        /// <summary>Wysłanie pliku do <c>api/media/</c>; odpowiedź zawiera uuid pliku.</summary>
        public async Task<ApiloMedia> UploadMediaAsync(byte[] content, string fileName, string contentType = "application/pdf", CancellationToken ct = default)
        {
            // Checked before any request is made: a null or empty file raises ArgumentException.
            if (content == null || content.Length == 0) throw new ArgumentException("Pusty plik.", nameof(content));

            // The body is the file bytes themselves, sent with the given Content-Type and a
            // form-data Content-Disposition naming the field "file" and the file name.
            var response = await ExecuteRawAsync(HttpMethod.Post, "api/media/", () =>
            {
                // Built inside the factory so that every attempt, including a repeat after a 401,
                // gets new content.
                var c = new ByteArrayContent(content);
                c.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                c.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = fileName };
                return c;
            }, ct).ConfigureAwait(false);

            // Read with the default serializer settings, not with ResponseSettings.
            return JsonConvert.DeserializeObject<ApiloMedia>(response.Body);
        }

        public Task<ApiloOrderDocument> AddOrderDocumentAsync(string orderId, ApiloDocumentRequest request, CancellationToken ct = default)
            => PostAsync<ApiloOrderDocument>("api/orders/" + Uri.EscapeDataString(orderId) + "/documents/", request, ct);

        /// <summary>Dołączenie faktury PDF do zamówienia: upload pliku i dokument typu <see cref="DocumentTypeInvoiceKey"/>.</summary>
        public async Task<ApiloOrderDocument> AddOrderInvoiceAsync(string orderId, string number, string externalId, decimal net, decimal gross,
            string currency, byte[] pdf, string fileName, CancellationToken ct = default)
        {
            // Three requests in order: upload, type dictionary, document. If a later step fails,
            // the file uploaded in the first step stays on the server.
            var media = await UploadMediaAsync(pdf, fileName, "application/pdf", ct).ConfigureAwait(false);
            if (media == null || string.IsNullOrEmpty(media.Uuid))
                throw new ApiloApiException("POST api/media/", 200, "odpowiedź nie zawiera uuid pliku", null);

            var types = await GetDocumentTypeMapAsync(ct).ConfigureAwait(false);
            // The E_INVOICE key is matched case-insensitively and the first match wins; its
            // numeric Id, not the key, goes into the document.
            var invoiceType = types.FirstOrDefault(t => string.Equals(t.Key, DocumentTypeInvoiceKey, StringComparison.OrdinalIgnoreCase));
            if (invoiceType == null)
                throw new ApiloApiException("GET api/orders/documents/map/", 200, "słownik nie zawiera typu dokumentu E_INVOICE", null);

            // Links the uploaded file through its uuid and sends the net and gross amounts as
            // given, with CurrencyValue fixed at 1.
            return await AddOrderDocumentAsync(orderId, new ApiloDocumentRequest
            {
                Number = number,
                IdExternal = externalId,
                Currency = currency,
                CurrencyValue = 1m,
                PriceWithoutTax = net,
                PriceWithTax = gross,
                Type = invoiceType.Id,
                Media = media.Uuid,
            }, ct).ConfigureAwait(false);
        }

        /// <summary>Jedna strona produktów magazynu (<c>api/warehouse/product/</c>).</summary>
        public async Task<ApiloProductsPage> GetProductsAsync(int offset = 0, int limit = MaxPageSize, string sku = null, string ean = null, CancellationToken ct = default)
        {
            // Only the limit is range-checked; null sku and ean are dropped from the address by
            // BuildUri.
            if (limit < 1 || limit > MaxPageSize) throw new ArgumentOutOfRangeException(nameof(limit));
            var q = new Dictionary<string, string>
            {
                ["offset"] = offset.ToString(CultureInfo.InvariantCulture),
                ["limit"] = limit.ToString(CultureInfo.InvariantCulture),
                ["sku"] = sku,
                ["ean"] = ean,
            };
            return await GetAsync<ApiloProductsPage>("api/warehouse/product/", q, ct).ConfigureAwait(false) ?? new ApiloProductsPage();
        }

        /// <summary>Wszystkie produkty magazynu (kolejne strony, bez duplikatów).</summary>
        public async Task<List<ApiloProduct>> GetAllProductsAsync(CancellationToken ct = default)
        {
            var all = new List<ApiloProduct>();
            var seen = new HashSet<int>();
            var offset = 0;
            while (true)
            {
                // Pages are always requested at the maximum size, so a page shorter than
                // MaxPageSize marks the end.
                var page = await GetProductsAsync(offset, MaxPageSize, null, null, ct).ConfigureAwait(false);

                var added = 0;
                foreach (var p in page.Products)
                {
                    if (!seen.Add(p.Id)) continue;
                    all.Add(p);
                    added++;
                }

                if (page.Products.Count < MaxPageSize || added == 0) break;
                offset += page.Products.Count;
            }
            return all;
        }

        public async Task<List<ApiloPrice>> GetPricesAsync(CancellationToken ct = default)
        {
            // Makes a single request with no paging; a null page or a null list gives an empty
            // list.
            var page = await GetAsync<ApiloPricesPage>("api/warehouse/price/", null, ct).ConfigureAwait(false);
            return page?.List ?? new List<ApiloPrice>();
        }

        /// <summary>
        /// Writes the offset as ±hh:mm through the zzz pattern; BuildUri escapes the "+" of a
        /// positive offset as %2B, since a raw "+" in a query string is commonly read as a space.
        /// </summary>
        private static string Iso(DateTimeOffset date) => date.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);

        private async Task<T> RequestAsync<T>(HttpMethod method, string path, IDictionary<string, string> query, object body, CancellationToken ct)
        {
            // A string body is sent unchanged; any other object is serialized once with
            // RequestSettings, so null fields are left out and every attempt reuses the same JSON.
            var json = body == null ? null : (body as string ?? JsonConvert.SerializeObject(body, RequestSettings));
            var response = await ExecuteAsync(method, path, query,
                () => json == null ? null : new StringContent(json, Encoding.UTF8, "application/json"),
                binary: false, ct).ConfigureAwait(false);

            // An empty or whitespace body gives default(T), which is null for classes; this is why
            // callers add fallbacks with ??.
            if (string.IsNullOrWhiteSpace(response.Body)) return default(T);
            try { return JsonConvert.DeserializeObject<T>(response.Body, ResponseSettings); }
            catch (JsonException ex)
            {
                // A body that cannot be deserialized becomes ApiloApiException with the status
                // code and the masked body, cut to 500 characters.
                throw new ApiloApiException(method + " " + path, response.StatusCode, "nie udało się odczytać odpowiedzi: " + ex.Message,
                    SecretMasker.Truncate(Mask(response.Body), 500));
            }
        }

        /// <summary>
        /// Jedno wywołanie z autoryzacją Bearer: przy HTTP 401 wymuszone jest odświeżenie tokenu
        /// i jedna powtórka — chyba że tokeny odświeżono w ciągu <see cref="MinOdstepWymuszonegoOdswiezenia"/>,
        /// a odrzucony token jest wciąż bieżący.
        /// </summary>
        internal async Task<ApiResponse> ExecuteAsync(HttpMethod method, string path, IDictionary<string, string> query,
            Func<HttpContent> contentFactory, bool binary, CancellationToken ct)
        {
            // The label, such as "GET api/orders/", names the call in SendAsync and in exceptions.
            var operation = method.Method + " " + path.TrimStart('/');
            string access = null;
            // Runs at most two passes: the continue below needs pass == 0, so the second pass
            // either returns or throws.
            for (var pass = 0; ; pass++)
            {
                // Only the second pass forces a refresh, unless another caller has already
                // replaced the token that the first pass sent.
                access = await GetAccessTokenAsync(forceRefresh: pass > 0, access, ct).ConfigureAwait(false);
                var response = await SendAsync(operation,
                    () =>
                    {
                        // contentFactory is called for each request built, so both passes and any
                        // retries inside SendAsync send fresh content.
                        var req = new HttpRequestMessage(method, BuildUri(path, query)) { Content = contentFactory() };
                        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", access);
                        req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        return req;
                    }, ct, binary: binary,
                    retry: method == HttpMethod.Post ? RetryMode.RateLimitOnly : RetryMode.All).ConfigureAwait(false);

                // A 401 allows one repeat with a new token; if the tokens were just refreshed and
                // the token sent is still the current one, another refresh would not help and the
                // error goes to the caller.
                if (response.StatusCode == 401 && pass == 0 && (!OdswiezonoNiedawno() || access != _tokens?.AccessToken)) continue;

                // Any other failure, or a 401 on the second pass, becomes ApiloApiException.
                if (!response.IsSuccess) throw ToApiException(operation, response);
                return response;
            }
        }

        /// <summary>Czy tokeny odświeżono w ciągu <see cref="MinOdstepWymuszonegoOdswiezenia"/>.</summary>
        private bool OdswiezonoNiedawno() =>
            _ostatnieOdswiezenieUtc.HasValue && UtcNow - _ostatnieOdswiezenieUtc.Value < MinOdstepWymuszonegoOdswiezenia;

        /// <summary>Wywołanie z własną treścią requestu (np. upload mediów).</summary>
        internal Task<ApiResponse> ExecuteRawAsync(HttpMethod method, string path,
            Func<HttpContent> contentFactory, CancellationToken ct)
            => ExecuteAsync(method, path, null, contentFactory, binary: false, ct);

        /// <summary>
        /// Builds the address relative to _baseUri, adding the query parameters that are not null.
        /// </summary>
        private Uri BuildUri(string path, IDictionary<string, string> query)
        {
            var relative = path.TrimStart('/');
            var sb = new StringBuilder(relative);
            if (query != null)
            {
                // A path that already has a query string gets further parameters joined with "&".
                var sep = relative.Contains("?") ? '&' : '?';
                foreach (var kv in query)
                {
                    if (kv.Value == null) continue;
                    // Key and value are escaped separately, so "&", "=", "+" and ":" inside values
                    // do not break the query.
                    sb.Append(sep).Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value));
                    sep = '&';
                }
            }
            return new Uri(_baseUri, sb.ToString());
        }

        /// <summary>
        /// Mapowanie nieudanej odpowiedzi Apilo na wyjątek z komunikatem serwera
        /// (<c>message</c> lub <c>description</c>) i kodem błędu (<c>code</c>).
        /// </summary>
        private ApiloApiException ToApiException(string operation, ApiResponse response)
        {
            string apiMessage = null;
            try
            {
                // A null body is parsed as an empty string, which throws JsonReaderException and
                // lands in the catch below, as does a body that is a JSON array or plain text.
                var envelope = JObject.Parse(response.Body ?? "");
                // "message" is taken first; "description" is used only when "message" is missing
                // or null.
                apiMessage = (string)envelope["message"] ?? (string)envelope["description"];
                var code = (string)envelope["code"];
                // Example: message "X" with code "E1" gives "X (kod E1)"; with no message, only "
                // (kod E1)" is left.
                if (!string.IsNullOrEmpty(code)) apiMessage = apiMessage + " (kod " + code + ")";
            }
            catch (JsonException) { /* ciało niebędące JSON-em - użyjemy przycięcia */ }

            // Both the server message and the body are masked; the body is also cut to 500
            // characters.
            return new ApiloApiException(operation, response.StatusCode, Mask(apiMessage),
                SecretMasker.Truncate(Mask(response.Body), 500));
        }

        /// <summary>
        /// Used by RequestAsync for request bodies: compact JSON with no null fields.
        /// </summary>
        private static readonly JsonSerializerSettings RequestSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,      // pola null nie są wysyłane.
            Formatting = Formatting.None,
        };

        /// <summary>
        /// Date strings in responses are read as DateTimeOffset, so the offset the server sends is
        /// kept.
        /// </summary>
        private static readonly JsonSerializerSettings ResponseSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,   // obce / nowe pola JSON: ignorujemy.
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.DateTimeOffset,
        };

        /// <summary>
        /// Minimalny odstęp od ostatniego odświeżenia tokenów, poniżej którego HTTP 401
        /// nie wymusza kolejnego odświeżenia.
        /// </summary>
        private static readonly TimeSpan MinOdstepWymuszonegoOdswiezenia = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Apilo reports the update count as a string, which UpdateOrderStatusAsync compares with
        /// "0".
        /// </summary>
        private class UpdatesResponse
        {
            [JsonProperty("updates")] public string Updates { get; set; }
        }
    }

    /// <summary>Błąd odpowiedzi serwera Apilo.</summary>
    public class ApiloApiException : Exception
    {
        /// <summary>
        /// The message has the form "Apilo GET api/orders/ -&gt; HTTP 404: text"; the part after
        /// the colon is left out when there is no text.
        /// </summary>
        public ApiloApiException(string operation, int httpStatus, string message, string body)
            : base("Apilo " + operation + " -> HTTP " + httpStatus + (string.IsNullOrEmpty(message) ? "" : ": " + message))
        {
            Operation = operation;
            HttpStatus = httpStatus;
            ApiMessage = message;
            Body = body;
        }

        public string Operation { get; }
        public int HttpStatus { get; }
        public string ApiMessage { get; }
        public string Body { get; }
    }

    /// <summary>Nie udało się uzyskać ważnego tokenu.</summary>
    public class ApiloAuthException : Exception
    {
        /// <summary>
        /// For failed token retrieval, the inner exception holds the last ApiloApiException from
        /// auth/token, if any request was made.
        /// </summary>
        public ApiloAuthException(string message, Exception inner = null) : base(message, inner) { }
    }
}

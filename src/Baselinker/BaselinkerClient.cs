/*
 * Wraps the Baselinker HTTP API. Each public method builds a parameter object and passes it
 * through CallAsync to CallRawAsync. CallRawAsync turns it into JSON, posts it as a form body with
 * the token header through the base class's SendAsync, and parses the JSON reply. A reply whose
 * status is not SUCCESS is either paused and resent, when its error code mentions LIMIT, or
 * returned as a failed BaselinkerResponse, which CallAsync turns into BaselinkerApiException.
 * Typed helpers read one key of the reply with a shared lenient serializer, and the GetAll methods
 * repeat single-page calls, dropping duplicate ids and advancing a page number or cursor until a
 * stop condition. Bulk data and update methods split their input into batches of ProductBatchSize
 * and make one call per batch, in order.
 */
#nullable enable

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IntegrationClients.Http;

namespace IntegrationClients.Baselinker
{
    /// <summary>
    /// Client for one Baselinker token; the token and options are set once in the constructor and
    /// only read afterwards.
    /// </summary>
    public sealed class BaselinkerClient : ApiClientBase
    {
        /// <summary>
        /// Sent as the X-BLToken header on every request built by BuildRequest; Prepare also puts
        /// it first in the secrets list.
        /// </summary>
        private readonly string _token;
        /// <summary>
        /// The options object the base class exposes as Options, kept as the concrete type so
        /// Endpoint, RateLimitRetries and RateLimitPause can be read.
        /// </summary>
        private readonly BaselinkerClientOptions _opts;

        // ── Wielkość wsadów ───────────────────────────────────────────────
        /// <summary>Maksymalna liczba produktów w jednym wywołaniu <c>*Data</c> / update (limit Baselinkera).</summary>
        public const int ProductBatchSize = 1000;

        /// <summary>Wielkość strony, od której stronicowanie pobiera kolejną stronę.</summary>
        public const int PageSize = 100;

        // ── Deserializacja odpowiedzi ─────────────────────────────────────
        /// <summary>
        /// Program nie zna wszystkich pól Baselinkera. <c>MissingMemberHandling.Ignore</c>
        /// sprawia, że nieznane pole odpowiedzi nie powoduje błędu deserializacji.
        /// </summary>
        public static JsonSerializer CreateResponseSerializer() => JsonSerializer.Create(new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,

            // Baselinker pusty słownik serializuje jako []. Konwerter traktuje [] w polu
            // słownikowym jako brak wyników, a nie jako błąd deserializacji.
            Converters = { new EmptyArrayAsDictionaryConverter() }
        });

        /// <summary>
        /// Used only for request bodies. Null properties of anonymous parameter objects are
        /// dropped, so optional arguments such as series_id or pickup_date are left out rather than
        /// sent as null, and no indentation is added to the payload.
        /// </summary>
        private static readonly JsonSerializerSettings RequestSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None
        };

        /// <summary>
        /// Shared instance built by CreateResponseSerializer; every typed read in this class,
        /// including CallAsync&lt;T&gt;, goes through it, so unknown fields and [] in dictionary
        /// fields do not fail.
        /// </summary>
        private static readonly JsonSerializer ResponseSerializer = CreateResponseSerializer();

        /// <param name="token">Token API Baselinkera (w nagłówku X-BLToken).</param>
        /// <param name="options">Opcje (endpoint, limity zapytań, sekrety).</param>
        public BaselinkerClient(string token, BaselinkerClientOptions? options = null,
            HttpMessageHandler? handler = null)
            // Token trafia do listy sekretów maskowanych w logach i wyjątkach klienta.
            : base("Baselinker", handler, Prepare(token, options))
        {
            // This runs after the base constructor has already received Prepare's output, but a
            // blank token still ends in ArgumentException before the instance can be used.
            if (string.IsNullOrWhiteSpace(token)) throw new ArgumentException("Brak tokenu Baselinker.", nameof(token));
            _token = token;
            // Reads back the options given to the base constructor as the concrete type; the cast
            // throws InvalidCastException if Options is not a BaselinkerClientOptions.
            _opts = (BaselinkerClientOptions)Options;
        }

        /// <summary>
        /// Runs inside the base-constructor call, before the constructor body, so it can use only
        /// its arguments. It creates default options when none are given, then replaces Secrets
        /// with a delegate that returns the token first, followed by whatever the caller's own
        /// Secrets delegate yields.
        /// </summary>
        private static BaselinkerClientOptions Prepare(string token, BaselinkerClientOptions? options)
        {
            options = options ?? new BaselinkerClientOptions();
            // Captured before the reassignment below; reading options.Secrets inside the lambda
            // instead would make the delegate call itself.
            var userSecrets = options.Secrets;
            options.Secrets = () =>
            {
                // A new list on each call, so repeated calls never pile up entries. The caller's
                // options object itself is modified: passing it to a second client wraps the first
                // delegate again, and both tokens are listed.
                var s = new List<string> { token };
                if (userSecrets != null) s.AddRange(userSecrets());
                return s;
            };
            return options;
        }

        /// <summary>
        /// Woła metodę Baselinkera. Zwraca <c>JObject</c> z kluczami odpowiedzi
        /// (inventories, products, order_added itd.). Błędy API -> <see cref="BaselinkerApiException"/>.
        /// </summary>
        public async Task<JObject> CallAsync(string method, object? parameters = null, CancellationToken ct = default)
        {
            // Rate-limit pauses and HTTP retry settings are handled inside CallRawAsync; the
            // response seen here is final.
            var response = await CallRawAsync(method, parameters, ct).ConfigureAwait(false);
            if (response.IsSuccess) return response.Body;
            // ErrorCode is null when the reply had no error_code; the message was already masked
            // in CallRawAsync.
            throw new BaselinkerApiException(method, response.ErrorCode, response.ErrorMessage,
                response.HttpStatus, response.MaskedBody);
        }

        /// <summary>Wariant <see cref="CallAsync"/>, który zwraca również kod i komunikat błędu zamiast rzucać.</summary>
        public async Task<BaselinkerResponse> CallRawAsync(string method, object? parameters = null, CancellationToken ct = default)
        {
            // Three input shapes. Null becomes {}, a string is taken as ready JSON and sent
            // unchanged, and anything else (anonymous objects, JObject, request classes) is
            // serialized with RequestSettings. Example: new { order_id = 5, series_id =
            // (long?)null } gives {"order_id":5}.
            var json = parameters == null ? "{}"
                : (parameters as string) ?? JsonConvert.SerializeObject(parameters, RequestSettings);

            // Baselinker nie udostępnia gwarancji idempotencji dla metod add/create, a retry
            // mogłoby tworzyć duplikaty zamówień lub paczek. Pozostałe metody używają
            // domyślnej polityki klienta.
            var retry = IsCreating(method) ? RetryMode.None : RetryMode.All;
            // Counts only pauses after a LIMIT error code and is capped at RateLimitRetries;
            // HTTP-level retry is the separate retry value passed to SendAsync.
            int pauses = 0;
            // Each pass sends the same JSON again; a pass ends in a return, an exception, or a
            // continue after a rate-limit pause.
            while (true)
            {
                // A factory is passed instead of a message, so each invocation builds a new
                // HttpRequestMessage from the same json string.
                var response = await SendAsync(method, () => BuildRequest(method, json), ct,
                    false, retry).ConfigureAwait(false);
                // A non-success HTTP response is reported with a null error code and the message
                // "HTTP <status>". It never reaches the rate-limit check, so pauses apply only to
                // replies that arrived and parsed.
                if (!response.IsSuccess)
                    throw new BaselinkerApiException(method, null, "HTTP " + response.StatusCode,
                        response.StatusCode, Mask(response.Body));

                JObject obj;
                try
                {
                    // The reply must be a JSON object; an array or scalar body also throws
                    // JsonReaderException, a JsonException, and lands in the catch.
                    obj = JObject.Parse(response.Body);
                }
                catch (JsonException)
                {
                    // The body kept in the exception is masked and then cut to 500 characters, so
                    // a large non-JSON error page is not stored whole.
                    throw new BaselinkerApiException(method, "INVALID_RESPONSE",
                        "odpowiedź nie jest poprawnym JSON-em", response.StatusCode,
                        SecretMasker.Truncate(Mask(response.Body), 500));
                }

                // Baselinker zwraca status i błąd w tym samym payloadzie `JObject`.
                // Przekroczony limit zapytań obsługujemy pauzą i ponowieniem.
                string? status = (string?)obj["status"];
                // error_code and error_message may be absent; the casts then give null.
                string? code = (string?)obj["error_code"];
                string? message = (string?)obj["error_message"];
                // A pause happens only when all three hold: status is not SUCCESS (any case), the
                // code contains LIMIT, and fewer than RateLimitRetries pauses have been taken.
                // Example with RateLimitRetries = 2: two LIMIT replies cause two pauses, and a
                // third LIMIT reply falls through and is returned as a failed response.
                if (!string.Equals(status, "SUCCESS", StringComparison.OrdinalIgnoreCase) &&
                    IsRateLimit(code) && pauses < _opts.RateLimitRetries)
                {
                    // Waits RateLimitPause, then resends the identical request.
                    await DelayAsync(_opts.RateLimitPause, ct).ConfigureAwait(false);
                    pauses++;
                    continue;
                }

                // Returned whether or not the call succeeded; only CallAsync decides to throw.
                // MaskedBody holds the masked body cut to 500 characters for diagnostics.
                return new BaselinkerResponse
                {
                    Body = obj,
                    IsSuccess = string.Equals(status, "SUCCESS", StringComparison.OrdinalIgnoreCase),
                    ErrorCode = code,
                    ErrorMessage = Mask(message),
                    HttpStatus = response.StatusCode,
                    MaskedBody = SecretMasker.Truncate(Mask(response.Body), 500)
                };
            }
        }

        /// <summary>Wariant <see cref="CallAsync"/>, który deserializuje odpowiedź do typu <typeparamref name="T"/>.</summary>
        public async Task<T> CallAsync<T>(string method, object? parameters = null, CancellationToken ct = default)
        {
            var obj = await CallAsync(method, parameters, ct).ConfigureAwait(false);
            // Converts the whole reply object, status fields included, into T with the lenient
            // serializer, so T needs only the properties it reads.
            return obj.ToObject<T>(ResponseSerializer)!;
        }

        /// <summary>
        /// Case-insensitive prefix test. addInventoryProduct, addInvoice, addOrderInvoiceFile,
        /// createPackage and createPackageManual match and get RetryMode.None; get, set, update and
        /// delete methods do not.
        /// </summary>
        private static bool IsCreating(string method) =>
            method.StartsWith("add", StringComparison.OrdinalIgnoreCase) ||
            method.StartsWith("create", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Substring match, so any error code containing LIMIT in any case counts, not one exact
        /// code.
        /// </summary>
        private static bool IsRateLimit(string? errorCode) =>
            errorCode != null && errorCode.IndexOf("LIMIT", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Builds a form-encoded body with two fields: method, and parameters, which holds the JSON
        /// text.
        /// </summary>
        private HttpRequestMessage BuildRequest(string method, string parametersJson)
        {
            // Both values go through EscapeLong, which escapes long text in pieces of at most
            // 20000 characters.
            var content = "method=" + EscapeLong(method) + "&parameters=" + EscapeLong(parametersJson);

            // Always a POST to the configured endpoint; the API method name travels in the body,
            // not in the URL.
            var req = new HttpRequestMessage(HttpMethod.Post, _opts.Endpoint)
            {
                Content = new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded")
            };
            // TryAddWithoutValidation adds the header without parsing its value; its bool result
            // is ignored.
            req.Headers.TryAddWithoutValidation("X-BLToken", _token);
            return req;
        }

        /// <summary>
        /// Gives the same output as one Uri.EscapeDataString call, but escapes pieces of up to
        /// 20000 characters and joins them. Escaping works per character or surrogate pair, so the
        /// joined pieces match as long as no pair is split. Example: 45000 characters give pieces
        /// of 20000, 20000 and 5000; if character 19999 is a high surrogate, the first piece has
        /// 19999 characters and the next starts with that surrogate.
        /// </summary>
        internal static string EscapeLong(string? value)
        {
            // Null and empty both give an empty field value.
            if (string.IsNullOrEmpty(value)) return "";
            if (value.Length <= 20000) return Uri.EscapeDataString(value);
            // The capacity is only a starting guess of 1.25 times the input; the builder grows
            // when escaping expands the text more.
            var sb = new StringBuilder(value.Length + value.Length / 4);
            int i = 0;
            while (i < value.Length)
            {
                int take = Math.Min(20000, value.Length - i);
                // Checked only when more text follows; the last piece ends at the string's end and
                // cannot split a pair.
                if (i + take < value.Length && char.IsHighSurrogate(value[i + take - 1])) take--; // nie tnij pary surogatowej
                sb.Append(Uri.EscapeDataString(value.Substring(i, take)));
                i += take;
            }
            return sb.ToString();
        }

        // ── Magazyny i produkty ───────────────────────────────────────────

        /// <summary>Pobiera listę magazynów konta.</summary>
        public async Task<List<BlInventory>> GetInventoriesAsync(CancellationToken ct = default)
        {
            var obj = await CallAsync("getInventories", null, ct).ConfigureAwait(false);
            // A missing key gives an empty list rather than null; a present key is converted with
            // the lenient serializer.
            return obj["inventories"] == null
                ? new List<BlInventory>()
                : obj["inventories"]!.ToObject<List<BlInventory>>(ResponseSerializer)!;
        }

        /// <summary>Grupy cen dostępne w koncie.</summary>
        public async Task<List<BlPriceGroup>> GetInventoryPriceGroupsAsync(CancellationToken ct = default)
        {
            var obj = await CallAsync("getInventoryPriceGroups", null, ct).ConfigureAwait(false);
            // Same pattern: no price_groups key gives an empty list.
            return obj["price_groups"] == null
                ? new List<BlPriceGroup>()
                : obj["price_groups"]!.ToObject<List<BlPriceGroup>>(ResponseSerializer)!;
        }

        /// <summary>Dostępne klucze pól tekstowych danego magazynu.</summary>
        public async Task<Dictionary<string, string>> GetInventoryAvailableTextFieldKeysAsync(string inventoryId,
            CancellationToken ct = default)
        {
            // inventory_id is sent as the string given.
            var obj = await CallAsync("getInventoryAvailableTextFieldKeys", new { inventory_id = inventoryId }, ct)
                .ConfigureAwait(false);
            // Dictionary-shaped field, so an empty map sent as [] is handled by the converter
            // registered in CreateResponseSerializer.
            return obj["text_field_keys"] == null
                ? new Dictionary<string, string>()
                : obj["text_field_keys"]!.ToObject<Dictionary<string, string>>(ResponseSerializer)!;
        }

        /// <summary>Dodatkowe pola produktów magazynu.</summary>
        public async Task<List<JObject>> GetInventoryExtraFieldsAsync(CancellationToken ct = default)
        {
            var obj = await CallAsync("getInventoryExtraFields", null, ct).ConfigureAwait(false);
            // Entries stay as raw JObject, so every field of each extra field is kept without a
            // typed model.
            return obj["extra_fields"] == null
                ? new List<JObject>()
                : obj["extra_fields"]!.ToObject<List<JObject>>(ResponseSerializer)!;
        }

        // ── Tworzenie produktów ───────────────────────────────────────────
        // Baselinker nie przyjmuje tu idempotency key. Client nie retryuje addInventoryProduct
        // po utracie/niezrozumieniu odpowiedzi: powtórka mogłaby utworzyć drugi produkt.

        /// <summary>Tworzy produkt w magazynie. <paramref name="product"/> to pola produktu wg
        /// specyfikacji Baselinkera (inventory_id, sku, name, stock, images, ...). Zwraca JObject
        /// odpowiedzi z identyfikatorem w polu <c>product_id</c>.</summary>
        public Task<JObject> AddInventoryProductAsync(IDictionary<string, object?> product,
            CancellationToken ct = default)
        {
            // Copies the dictionary into a JObject. A null value becomes an explicit JSON null
            // rather than a missing key; other values go through JToken.FromObject.
            var obj = new JObject();
            foreach (var kv in product)
                obj[kv.Key] = kv.Value == null ? JValue.CreateNull() : JToken.FromObject(kv.Value);
            // The name starts with add, so CallRawAsync sends it without HTTP retry. A LIMIT reply
            // is still paused and resent, because that path runs only after an error reply has
            // been received and parsed.
            return CallAsync("addInventoryProduct", obj, ct);
        }

        /// <summary>Jedna strona listy produktów jako mapa product_id → dane. <paramref name="page"/> ≥ 1
        /// (strony liczone od 1); mniejsza wartość rzuca <see cref="ArgumentOutOfRangeException"/> lokalnie.
        /// <paramref name="includeVariants"/> → <c>"include_variants": true</c>: w mapie są wtedy
        /// także warianty produktów.</summary>
        public async Task<Dictionary<long, BlInventoryProduct>> GetInventoryProductsListAsync(
            string inventoryId, int page = 1, CancellationToken ct = default, bool includeVariants = false)
        {
            // Checked before any request, so an invalid page never reaches the API.
            if (page < 1)
                throw new ArgumentOutOfRangeException(nameof(page),
                    "Strony Baselinkera liczone są od 1.");
            // Built as a JObject so include_variants is added only when requested, instead of
            // always being sent as false.
            var parameters = new JObject { ["inventory_id"] = inventoryId, ["page"] = page };
            if (includeVariants)
                parameters["include_variants"] = true;
            var obj = await CallAsync("getInventoryProductsList", parameters, ct).ConfigureAwait(false);
            // Ids come from the keys of the products map, not from the item bodies, and are
            // written into each item's Id.
            return ReadProducts<BlInventoryProduct>(obj, (p, id) => p.Id = id);
        }

        /// <summary>Wszystkie produkty magazynu — kolejne strony bez duplikatów, najwyżej
        /// <paramref name="maxPages"/> stron. Koniec: pusta strona albo strona bez nowych produktów.
        /// <paramref name="includeVariants"/> — jak w <see cref="GetInventoryProductsListAsync"/>.</summary>
        public async Task<List<BlInventoryProduct>> GetAllInventoryProductsAsync(string inventoryId,
            int maxPages = 10000, CancellationToken ct = default, bool includeVariants = false)
        {
            // Each product is kept from the first page that contains it; later copies with the
            // same id are dropped.
            var all = new List<BlInventoryProduct>();
            var seen = new HashSet<long>();
            // Pages start at 1 to pass GetInventoryProductsListAsync's check; with maxPages below
            // 1 no request is made and the list is empty.
            for (int page = 1; page <= maxPages; page++)
            {
                var batch = await GetInventoryProductsListAsync(inventoryId, page, ct, includeVariants)
                    .ConfigureAwait(false);
                if (batch.Count == 0) break;
                int added = 0;
                foreach (var p in batch.Values)
                    if (seen.Add(p.Id)) { all.Add(p); added++; }
                // Stops when a page brings only ids already seen, which also ends the loop if the
                // same page keeps coming back. Example: pages of 100, 100 and 40 new products
                // followed by an empty page give 240 products after four calls.
                if (added == 0) break;
            }
            return all;
        }

        /// <summary>Szczegółowe dane produktów, pobierane wsadami po <see cref="ProductBatchSize"/>.</summary>
        public async Task<List<BlInventoryProduct>> GetInventoryProductsDataAsync(string inventoryId,
            IEnumerable<long> productIds, CancellationToken ct = default)
        {
            var all = new List<BlInventoryProduct>();
            // productIds is read once, lazily, through Chunk. For example, 2500 ids make calls of
            // 1000, 1000 and 500 ids; no ids means no call and an empty list.
            foreach (var chunk in Chunk(productIds, ProductBatchSize))
            {
                var obj = await CallAsync("getInventoryProductsData",
                    new { inventory_id = inventoryId, products = chunk }, ct).ConfigureAwait(false);
                // Results follow batch order; ids missing from a reply are simply absent and are
                // not reported.
                all.AddRange(ReadProducts<BlInventoryProduct>(obj, (p, id) => p.Id = id).Values);
            }
            return all;
        }

        /// <summary>Jedna strona stanów magazynowych jako mapa product_id → stany. Strony liczone od 1.</summary>
        public async Task<Dictionary<long, BlProductStock>> GetInventoryProductsStockAsync(string inventoryId,
            int page = 1, CancellationToken ct = default)
        {
            // Same local page check as the product list, made before any request.
            if (page < 1)
                throw new ArgumentOutOfRangeException(nameof(page),
                    "Strony Baselinkera liczone są od 1.");
            // The anonymous property page is serialized under the name page.
            var obj = await CallAsync("getInventoryProductsStock",
                new { inventory_id = inventoryId, page }, ct).ConfigureAwait(false);
            // The stock item's Id is taken from the map key, as for products.
            return ReadProducts<BlProductStock>(obj, (p, id) => p.Id = id);
        }

        /// <summary>Stany wszystkich produktów magazynu — kolejne strony bez duplikatów, najwyżej
        /// <paramref name="maxPages"/> stron.</summary>
        public async Task<List<BlProductStock>> GetAllInventoryProductsStockAsync(string inventoryId,
            int maxPages = 10000, CancellationToken ct = default)
        {
            // Same paging and stop rules as GetAllInventoryProductsAsync, applied to stock pages.
            var all = new List<BlProductStock>();
            var seen = new HashSet<long>();
            for (int page = 1; page <= maxPages; page++)
            {
                var batch = await GetInventoryProductsStockAsync(inventoryId, page, ct).ConfigureAwait(false);
                if (batch.Count == 0) break;
                int added = 0;
                foreach (var p in batch.Values)
                    if (seen.Add(p.Id)) { all.Add(p); added++; }
                if (added == 0) break;
            }
            return all;
        }

        /// <summary>
        /// Keeps only the summed counter and drops the warnings.
        /// </summary>
        public async Task<int> UpdateInventoryProductsStockAsync(string inventoryId,
            IDictionary<long, IDictionary<string, int>> stock, CancellationToken ct = default) =>
            (await UpdateInventoryProductsStockWithWarningsAsync(inventoryId, stock, ct).ConfigureAwait(false)).Counter;

        /// <summary>Jak <see cref="UpdateInventoryProductsStockAsync"/>, ale komunikaty
        /// WARNING zbiera w <see cref="BlUpdateOutcome.Warnings"/>.</summary>
        public async Task<BlUpdateOutcome> UpdateInventoryProductsStockWithWarningsAsync(string inventoryId,
            IDictionary<long, IDictionary<string, int>> stock, CancellationToken ct = default)
        {
            // stock maps product id to an inner map of string key to quantity; 2500 products make
            // three calls of 1000, 1000 and 500.
            var outcome = new BlUpdateOutcome();
            foreach (var chunk in Chunk(stock, ProductBatchSize))
            {
                var products = new JObject();
                foreach (var kv in chunk)
                    products[kv.Key.ToString()] = JObject.FromObject(kv.Value);
                var r = await CallAsync<BlUpdateResult>("updateInventoryProductsStock",
                    new { inventory_id = inventoryId, products }, ct).ConfigureAwait(false);
                // Counter is summed across batches; for example, 1000 + 1000 + 480 gives 2480.
                outcome.Counter += r.Counter;
                // Warnings are merged by key across batches; a key repeated in a later batch
                // replaces the earlier text.
                foreach (var w in r.WarningMap)
                    outcome.Warnings[w.Key] = w.Value;
            }
            return outcome;
        }

        /// <summary>
        /// Keeps only the summed counter and drops the warnings.
        /// </summary>
        public async Task<int> UpdateInventoryProductsPricesAsync(string inventoryId,
            IDictionary<long, IDictionary<string, decimal>> prices, CancellationToken ct = default) =>
            (await UpdateInventoryProductsPricesWithWarningsAsync(inventoryId, prices, ct).ConfigureAwait(false)).Counter;

        /// <summary>Jak <see cref="UpdateInventoryProductsPricesAsync"/>, ale komunikaty
        /// WARNING zbiera w <see cref="BlUpdateOutcome.Warnings"/> zamiast gubić — wywołujący
        /// decyduje, czy i jak je pokazać.</summary>
        public async Task<BlUpdateOutcome> UpdateInventoryProductsPricesWithWarningsAsync(string inventoryId,
            IDictionary<long, IDictionary<string, decimal>> prices, CancellationToken ct = default)
        {
            // Same batching, counting and warning merge as the stock variant, with decimal values.
            var outcome = new BlUpdateOutcome();
            foreach (var chunk in Chunk(prices, ProductBatchSize))
            {
                var products = new JObject();
                foreach (var kv in chunk)
                    products[kv.Key.ToString()] = JObject.FromObject(kv.Value);
                var r = await CallAsync<BlUpdateResult>("updateInventoryProductsPrices",
                    new { inventory_id = inventoryId, products }, ct).ConfigureAwait(false);
                outcome.Counter += r.Counter;
                foreach (var w in r.WarningMap)
                    outcome.Warnings[w.Key] = w.Value;
            }
            return outcome;
        }

        /// <summary>
        /// Reads obj.products as an object keyed by id. Keys that do not parse as long are skipped,
        /// and a missing or non-object products value, such as an empty array, gives an empty map.
        /// </summary>
        private static Dictionary<long, T> ReadProducts<T>(JObject obj, Action<T, long> setId)
        {
            var map = new Dictionary<long, T>();
            var products = obj["products"] as JObject;
            if (products != null)
                foreach (var prop in products.Properties())
                {
                    if (!long.TryParse(prop.Name, out long id)) continue;
                    var item = prop.Value.ToObject<T>(ResponseSerializer)!;
                    // The caller supplies the id setter because T is generic and has no shared id
                    // property here.
                    setId(item, id);
                    map[id] = item;
                }
            return map;
        }

        /// <summary>
        /// Lazy batching: yields a list each time size items have been collected, then a shorter
        /// final list if any are left; an empty source yields nothing. A new list is started after
        /// each yield, so a batch already handed out is not changed.
        /// </summary>
        private static IEnumerable<List<T>> Chunk<T>(IEnumerable<T> source, int size)
        {
            var current = new List<T>(size);
            foreach (var item in source)
            {
                current.Add(item);
                if (current.Count == size) { yield return current; current = new List<T>(size); }
            }
            if (current.Count > 0) yield return current;
        }

        // ── Zamówienia ────────────────────────────────────────────────────

        /// <summary>Pobiera jedną stronę zamówień spełniających filtr.</summary>
        public async Task<List<BlOrder>> GetOrdersAsync(GetOrdersRequest? request,
            CancellationToken ct = default)
        {
            // A null request becomes a default GetOrdersRequest, serialized with RequestSettings
            // so null-valued filters are left out.
            var obj = await CallAsync("getOrders", request ?? new GetOrdersRequest(), ct).ConfigureAwait(false);
            return obj["orders"] == null
                ? new List<BlOrder>()
                : obj["orders"]!.ToObject<List<BlOrder>>(ResponseSerializer)!;
        }

        /// <summary>Wszystkie zamówienia spełniające filtr, stronicowane kursorem wybranym przez
        /// <paramref name="paging"/>: <c>Id</c> (id_from), <c>DateAdd</c> (date_from) albo
        /// <c>DateConfirmed</c> (date_confirmed_from). Koniec: zapytanie o jedno zamówienie, strona
        /// krótsza od <see cref="PageSize"/>, strona bez nowych zamówień, osiągnięcie
        /// <paramref name="maxOrders"/> albo <paramref name="maxPages"/>.</summary>
        public async Task<List<BlOrder>> GetAllOrdersAsync(GetOrdersRequest? request,
            OrdersPaging paging = OrdersPaging.Id, int maxOrders = 0, int maxPages = 500,
            CancellationToken ct = default)
        {
            // The cursor fields below are written to req, the result of Clone, not to request.
            var req = (request ?? new GetOrdersRequest()).Clone();
            var result = new List<BlOrder>();
            var seen = new HashSet<long>();
            // The page counter starts at 0 and only limits the loop to maxPages requests.
            for (int page = 0; page < maxPages; page++)
            {
                var batch = await GetOrdersAsync(req, ct).ConfigureAwait(false);
                int added = 0;
                foreach (var order in batch)
                    if (seen.Add(order.OrderId)) { result.Add(order); added++; }
                // Stops when filtering by one order id, when the page has fewer than PageSize
                // (100) orders, or when nothing new came back. Example: pages of 100, 100 and 37
                // orders end after the third call.
                if (req.OrderId.HasValue || batch.Count < PageSize || added == 0) break;
                // Checked after the page is added, so result can pass maxOrders by up to one page;
                // the final GetRange trims it.
                if (maxOrders > 0 && result.Count >= maxOrders) break;
                if (paging == OrdersPaging.Id)
                {
                    // Id cursor: the next request starts from the highest order id on this page; a
                    // non-positive maximum stops paging instead of sending that cursor.
                    long cursor = batch.Max(o => o.OrderId);
                    if (cursor <= 0) break;
                    req.IdFrom = cursor;
                }
                else
                {
                    // Date cursor: the highest DateConfirmed or DateAdd on the page, depending on
                    // paging; if every order on the page has 0 there, paging stops.
                    long cursor = paging == OrdersPaging.DateConfirmed
                        ? batch.Max(o => o.DateConfirmed)
                        : batch.Max(o => o.DateAdd);
                    if (cursor <= 0) break;
                    if (paging == OrdersPaging.DateConfirmed) req.DateConfirmedFrom = cursor;
                    else req.DateFrom = cursor;
                }
            }
            // Example: maxOrders 150 with two full pages gives 200 collected orders, cut to the
            // first 150.
            return maxOrders > 0 && result.Count > maxOrders ? result.GetRange(0, maxOrders) : result;
        }

        /// <summary>Ustawia status zamówienia.</summary>
        public Task SetOrderStatusAsync(long orderId, int statusId, CancellationToken ct = default) =>
            CallAsync("setOrderStatus", new { order_id = orderId, status_id = statusId }, ct);

        /// <summary>Ustawia pola zamówienia.</summary>
        public Task SetOrderFieldsAsync(long orderId,
            IDictionary<string, object?> fields, CancellationToken ct = default) =>
            CallAsync("setOrderFields", Merge("order_id", orderId, fields), ct);

        /// <summary>Ustawia pola pojedynczej pozycji zamówienia.</summary>
        public Task SetOrderProductFieldsAsync(long orderId, long orderProductId,
            IDictionary<string, object?> fields, CancellationToken ct = default)
        {
            // order_id is written first, then every entry of fields, so a field named order_id
            // replaces it; order_product_id is set after the merge and replaces any same-named
            // entry.
            var obj = Merge("order_id", orderId, fields);
            obj["order_product_id"] = orderProductId;
            return CallAsync("setOrderProductFields", obj, ct);
        }
        /// <summary>
        /// A missing statuses key gives an empty list.
        /// </summary>
        public async Task<List<BlOrderStatus>> GetOrderStatusListAsync(CancellationToken ct = default)
        {
            var obj = await CallAsync("getOrderStatusList", null, ct).ConfigureAwait(false);
            return obj["statuses"] == null
                ? new List<BlOrderStatus>()
                : obj["statuses"]!.ToObject<List<BlOrderStatus>>(ResponseSerializer)!;
        }

        /// <summary>
        /// Flattens the nested sources object into one BlOrderSource per type and id pair.
        /// </summary>
        public async Task<List<BlOrderSource>> GetOrderSourcesAsync(CancellationToken ct = default)
        {
            var obj = await CallAsync("getOrderSources", null, ct).ConfigureAwait(false);
            var list = new List<BlOrderSource>();
            JToken? tok = obj["sources"];
            // Odpowiedź to obiekt { typ źródła: { id: nazwa } }.
            if (tok is JObject sources)
            {
                foreach (var type in sources.Properties())
                {
                    // Types whose value is not an object, such as an empty array, are skipped.
                    if (!(type.Value is JObject items)) continue;
                    foreach (var item in items.Properties())
                    {
                        // Non-numeric source keys are skipped. Example: {"shop": {"12": "Main"}}
                        // gives Type shop, Id 12, Name Main.
                        if (long.TryParse(item.Name, out long id))
                            list.Add(new BlOrderSource { Type = type.Name, Id = id, Name = (string)item.Value! });
                    }
                }
            }
            return list;
        }

        /// <summary>Historia płatności zamówienia.</summary>
        public async Task<List<BlPayment>> GetOrderPaymentsHistoryAsync(long orderId,
            bool showFullHistory = true, CancellationToken ct = default)
        {
            // show_full_history is true unless the caller passes false.
            var obj = await CallAsync("getOrderPaymentsHistory",
                new { order_id = orderId, show_full_history = showFullHistory }, ct).ConfigureAwait(false);
            // A missing payments key gives an empty list.
            return obj["payments"] == null
                ? new List<BlPayment>()
                : obj["payments"]!.ToObject<List<BlPayment>>(ResponseSerializer)!;
        }

        /// <summary>Wpisy dziennika zdarzeń (logi) od <paramref name="lastLogId"/>, opcjonalnie
        /// filtrowane typami i zamówieniem.</summary>
        public async Task<List<BlJournalEntry>> GetJournalListAsync(long lastLogId,
            IEnumerable<int>? logTypes = null, long? orderId = null, CancellationToken ct = default)
        {
            // Identyfikatory wpisów liczone są od 1; mniejsza wartość jest podnoszona do 1.
            var obj = await CallAsync("getJournalList", new { last_log_id = Math.Max(1, lastLogId), log_type = logTypes?.ToArray(), order_id = orderId }, ct).ConfigureAwait(false);
            // A missing logs key gives an empty list.
            return obj["logs"] == null
                ? new List<BlJournalEntry>()
                : obj["logs"]!.ToObject<List<BlJournalEntry>>(ResponseSerializer)!;
        }

        /// <summary>Wszystkie wpisy dziennika od <paramref name="lastLogId"/>, stronicowane: każda
        /// strona zaczyna od najwyższego log_id poprzedniej + 1. Koniec: pusta strona, brak postępu
        /// kursora, strona krótsza od <see cref="PageSize"/> albo osiągnięcie <paramref name="maxEntries"/>.
        /// Zwraca też kursor do zapamiętania na kolejne wywołanie.</summary>
        public async Task<(List<BlJournalEntry> Entries, long NextCursor)> GetJournalAllAsync(long lastLogId,
            IEnumerable<int>? logTypes = null, int maxEntries = 0, CancellationToken ct = default)
        {
            // Turned into an array once, so the same array is reused for every page instead of
            // enumerating logTypes again.
            var types = logTypes?.ToArray();
            var all = new List<BlJournalEntry>();
            // Starts at lastLogId as given; GetJournalListAsync raises values below 1 to 1 only in
            // the request, and later values come from the ids received.
            long cursor = lastLogId;
            while (true)
            {
                var batch = await GetJournalListAsync(cursor, types, ct: ct).ConfigureAwait(false);
                if (batch.Count == 0) break;
                all.AddRange(batch);
                // The next cursor is one past the highest log_id received; for example, a page
                // with ids 501 to 600 moves it to 601.
                long next = batch.Max(b => b.LogId) + 1;
                // Stops if the highest id does not move the cursor forward, so a reply with lower
                // or equal ids cannot loop forever.
                if (next <= cursor) break;
                cursor = next;
                // The cursor is updated before this check, so NextCursor points past the last
                // stored entry even when stopping on a short page. Entries are not cut to
                // maxEntries; the whole last page is kept, to match the cursor.
                if (batch.Count < PageSize || (maxEntries > 0 && all.Count >= maxEntries)) break;
            }
            // If the first page is empty, the returned cursor is lastLogId unchanged.
            return (all, cursor);
        }

        /// <summary>
        /// Builds a parameter object with the id under idName first, then the fields; a null fields
        /// map gives just the id.
        /// </summary>
        private static JObject Merge(string idName, long id, IDictionary<string, object?>? fields)
        {
            var obj = new JObject { [idName] = id };
            if (fields != null)
                foreach (var kv in fields)
                    obj[kv.Key] = kv.Value == null ? JValue.CreateNull() : JToken.FromObject(kv.Value);
            return obj;
        }

        // ── Przesyłki ─────────────────────────────────────────────────────

        /// <summary>Pobiera paczki (przesyłki) zamówienia.</summary>
        public async Task<List<BlPackage>> GetOrderPackagesAsync(long orderId,
            CancellationToken ct = default)
        {
            // A missing packages key gives an empty list.
            var obj = await CallAsync("getOrderPackages", new { order_id = orderId }, ct).ConfigureAwait(false);
            return obj["packages"] == null
                ? new List<BlPackage>()
                : obj["packages"]!.ToObject<List<BlPackage>>(ResponseSerializer)!;
        }

        /// <summary>Pobiera etykietę przesyłki.</summary>
        /// <returns>Etykieta albo <c>null</c>, gdy odpowiedź nie zawiera etykiety.</returns>
        public async Task<BlLabel?> GetLabelAsync(string courierCode, long packageId,
            string? packageNumber = null, CancellationToken ct = default)
        {
            var obj = await CallAsync("getLabel",
                new { courier_code = courierCode, package_id = packageId, package_number = packageNumber }, ct).ConfigureAwait(false);
            // The label arrives base64-encoded under label; an empty or missing value means no
            // label, and null is returned instead of throwing.
            var b64 = (string?)obj["label"];
            if (string.IsNullOrEmpty(b64)) return null;
            // Extension is null when the reply has no extension key.
            return new BlLabel { Extension = (string?)obj["extension"], Content = DecodeBase64(b64!) };
        }

        /// <summary>Lista kurierów dostępnych na koncie.</summary>
        public async Task<List<BlCourier>> GetCouriersListAsync(CancellationToken ct = default)
        {
            var obj = await CallAsync("getCouriersList", null, ct).ConfigureAwait(false);
            // A missing couriers key gives an empty list.
            return obj["couriers"] == null
                ? new List<BlCourier>()
                : obj["couriers"]!.ToObject<List<BlCourier>>(ResponseSerializer)!;
        }

        /// <summary>Dodatkowe pola kuriera wymagane przy tworzeniu paczki.</summary>
        public Task<JObject> GetCourierFieldsAsync(string courierCode, CancellationToken ct = default) =>
            CallAsync("getCourierFields", new { courier_code = courierCode }, ct);

        /// <summary>Konta podpięte do kuriera.</summary>
        public Task<JObject> GetCourierAccountsAsync(string courierCode, CancellationToken ct = default) =>
            CallAsync("getCourierAccounts", new { courier_code = courierCode }, ct);

        /// <summary>Tworzy przesyłkę u kuriera zintegrowanego z kontem. Błędy API rzuca wyjątkiem;
        /// wywołanie nie jest ponawiane.</summary>
        public async Task<BlCreatePackageResult> CreatePackageAsync(BlCreatePackageRequest request,
            CancellationToken ct = default)
        {
            // Checked locally because a null request would otherwise be sent as {}.
            if (request == null) throw new ArgumentNullException(nameof(request));
            // The name starts with create, so it is sent without HTTP retry.
            return await CallAsync<BlCreatePackageResult>("createPackage", request, ct).ConfigureAwait(false);
        }

        /// <summary>Rejestruje przesyłkę o ręcznie podanym numerze listu; wywołanie nie jest ponawiane.</summary>
        public async Task<BlCreatePackageResult> CreatePackageManualAsync(long orderId, string courierCode,
            string packageNumber, long? pickupDate = null, bool? returnShipment = null,
            CancellationToken ct = default)
        {
            // pickup_date and return_shipment are left out of the JSON when not given, because
            // RequestSettings ignores nulls.
            return await CallAsync<BlCreatePackageResult>("createPackageManual", new
            {
                order_id = orderId,
                courier_code = courierCode,
                package_number = packageNumber,
                pickup_date = pickupDate,
                return_shipment = returnShipment
            }, ct).ConfigureAwait(false);
        }

        /// <summary>Usuwa przesyłkę kuriera.</summary>
        public Task DeleteCourierPackageAsync(string courierCode, long packageId, CancellationToken ct = default) =>
            CallAsync("deleteCourierPackage", new { courier_code = courierCode, package_id = packageId }, ct);

        /// <summary>Wystawia fakturę do zamówienia i zwraca jej identyfikator (0, gdy brak).</summary>
        public async Task<long> AddInvoiceAsync(long orderId, long? seriesId = null, bool? vatExemption = null,
            CancellationToken ct = default)
        {
            // The name starts with add, so it is sent without HTTP retry.
            var obj = await CallAsync("addInvoice",
                new { order_id = orderId, series_id = seriesId, vat_exemption = vatExemption }, ct).ConfigureAwait(false);
            // A missing or null invoice_id reads as 0.
            return ((long?)obj["invoice_id"]).GetValueOrDefault();
        }

        /// <summary>Wgrywa zewnętrzny plik faktury do zamówienia (addOrderInvoiceFile).</summary>
        public Task AddOrderInvoiceFileAsync(long invoiceId, byte[] file, string? externalInvoiceNumber,
            CancellationToken ct = default)
        {
            // Rejected before any request; an empty file would otherwise be sent as a bare data:
            // prefix.
            if (file == null || file.Length == 0) throw new ArgumentException("Pusty plik faktury.", nameof(file));
            // The file bytes are sent inline as data: followed by base64 inside the JSON
            // parameters, which can make this one of the long bodies EscapeLong splits.
            return CallAsync("addOrderInvoiceFile",
                new { invoice_id = invoiceId, external_file = "data:" + Convert.ToBase64String(file), external_invoice_number = externalInvoiceNumber }, ct);
        }

        /// <summary>Pobiera jedną stronę faktur spełniających filtr.</summary>
        public async Task<List<BlInvoice>> GetInvoicesAsync(GetInvoicesRequest? request,
            CancellationToken ct = default)
        {
            // A null request becomes a default GetInvoicesRequest; a missing invoices key gives an
            // empty list.
            var obj = await CallAsync("getInvoices", request ?? new GetInvoicesRequest(), ct).ConfigureAwait(false);
            return obj["invoices"] == null
                ? new List<BlInvoice>()
                : obj["invoices"]!.ToObject<List<BlInvoice>>(ResponseSerializer)!;
        }

        /// <summary>Wszystkie faktury spełniające filtr, stronicowane kursorem date_from (najwyższa
        /// data dodania na stronie). Koniec: zapytanie o jedną fakturę lub jedno zamówienie, strona
        /// krótsza od <see cref="PageSize"/>, strona bez nowych faktur, osiągnięcie
        /// <paramref name="maxInvoices"/> albo <paramref name="maxPages"/>.</summary>
        public async Task<List<BlInvoice>> GetAllInvoicesAsync(GetInvoicesRequest? request, int maxInvoices = 0,
            int maxPages = 500, CancellationToken ct = default)
        {
            // As with orders, cursor writes go to the object returned by Clone, not to request.
            var req = (request ?? new GetInvoicesRequest()).Clone();
            var result = new List<BlInvoice>();
            var seen = new HashSet<long>();
            for (int page = 0; page < maxPages; page++)
            {
                var batch = await GetInvoicesAsync(req, ct).ConfigureAwait(false);
                int added = 0;
                foreach (var inv in batch)
                    if (seen.Add(inv.InvoiceId)) { result.Add(inv); added++; }
                // A filter by a single invoice or order id is treated as one page; the other stops
                // match GetAllOrdersAsync.
                if (req.InvoiceId.HasValue || req.OrderId.HasValue || batch.Count < PageSize || added == 0) break;
                if (maxInvoices > 0 && result.Count >= maxInvoices) break;
                // The cursor is the highest DateAdd on the page; invoices already seen are skipped
                // when the next page overlaps.
                long cursor = batch.Max(i => i.DateAdd);
                if (cursor <= 0) break;
                req.DateFrom = cursor;
            }
            // Trimmed like orders: with maxInvoices 150 and 200 collected, the first 150 are
            // returned.
            return maxInvoices > 0 && result.Count > maxInvoices ? result.GetRange(0, maxInvoices) : result;
        }

        /// <summary>Pobiera plik faktury: base64 pod kluczem "invoice" oraz "invoice_number".
        /// Zwraca <c>null</c>, gdy odpowiedź nie zawiera pliku.</summary>
        public async Task<BlInvoiceFile?> GetInvoiceFileAsync(long invoiceId, bool? getExternalInvoice = null,
            CancellationToken ct = default)
        {
            var obj = await CallAsync("getInvoiceFile",
                new { invoice_id = invoiceId, get_external_invoice = getExternalInvoice }, ct).ConfigureAwait(false);
            // invoice holds the base64 file; an empty or missing value gives null.
            var b64 = (string?)obj["invoice"];
            if (string.IsNullOrEmpty(b64)) return null;
            return new BlInvoiceFile { Number = (string?)obj["invoice_number"], Content = DecodeBase64(b64!) };
        }

        /// <summary>
        /// Strips a leading data: prefix in any case and decodes the rest; invalid base64 throws
        /// FormatException from Convert.FromBase64String.
        /// </summary>
        private static byte[] DecodeBase64(string s)
        {
            // Treść może być poprzedzona prefiksem "data:".
            if (s.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(5);
            return Convert.FromBase64String(s);
        }
    }
}

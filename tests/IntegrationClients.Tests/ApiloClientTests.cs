/*
 * Unit tests for the Apilo REST client, run against a recording HTTP handler that answers with
 * canned replies, an in-memory token store and a clock the tests control. Each test lines up its
 * replies in the order the client's calls should take them, runs client methods, and then checks
 * the recorded requests (method, path, query, headers, body) and the parsed results. The token
 * tests move the clock or change the store to cover exchanging an authorization code, refreshing
 * ahead of expiry, one forced refresh on a 401, and falling back when a refresh is refused. A
 * request rate of 0 and a delay that completes at once keep every test from waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IntegrationClients.Apilo;
using IntegrationClients.Http;
using Newtonsoft.Json.Linq;

namespace IntegrationClients.Tests
{
    public class ApiloClientTests
    {
        private const string Secret = "sekret-klienta-apilo";
        /// <summary>
        /// Records each request the client sends and answers it with the reply queued next by Json
        /// or Reply. Calls, Last and Header give the tests access to what was sent.
        /// </summary>
        private readonly RecordingHandler _http = new RecordingHandler();
        /// <summary>
        /// Not readonly: UtcClock reads this field through a lambda, so a test that moves it also
        /// moves the client's time.
        /// </summary>
        private DateTime _now = new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc);
        private readonly InMemoryTokenStore _store;

        public ApiloClientTests()
        {
            // The access token stays valid for 20 days and the refresh token for 60 days from the
            // start time. Tests that leave the clock alone therefore use A0 and send no token
            // request.
            _store = new InMemoryTokenStore(new TokenSet { AccessToken = "A0", AccessExpiresUtc = _now.AddDays(20), RefreshToken = "R0", RefreshExpiresUtc = _now.AddDays(60) });
        }

        /// <summary>
        /// A test that needs a different starting token state passes its own store. All other tests
        /// share _store, so they can check what the client saved back to it.
        /// </summary>
        private ApiloClient Client(InMemoryTokenStore store = null) => new ApiloClient(new ApiloClientOptions
        {
            BaseUrl = "https://konto.test/rest",
            ClientId = "7",
            ClientSecret = Secret,
            RequestsPerMinute = 0,
            UtcClock = () => _now,
            Delay = (t, ct) => Task.CompletedTask,
        }, store ?? _store, _http);

        /// <summary>
        /// A token reply whose access expiry is 21 days after the starting clock and whose refresh
        /// expiry is 62 days after it, both written with a +00:00 offset.
        /// </summary>
        private static string Tokens(string access, string refresh) =>
            "{\"accessToken\":\"" + access + "\",\"accessTokenExpireAt\":\"2026-12-22T12:00:00+00:00\",\"refreshToken\":\"" + refresh + "\",\"refreshTokenExpireAt\":\"2027-02-01T12:00:00+00:00\"}";

        /// <summary>
        /// Path and query of the i-th recorded call, percent-encoded as sent, so the tests compare
        /// the exact query strings.
        /// </summary>
        private string Path(int i) => _http.Calls[i].Uri.PathAndQuery;

        [Fact]
        public async Task AuthorizationCodeIsExchangedOnceAndTheTokenReused()
        {
            // The store holds only an authorization code. The first call must therefore exchange
            // it (call 0) before running whoami (call 1). The second whoami (call 2) reuses A1,
            // which is still valid, so the test expects 3 calls in all.
            var store = new InMemoryTokenStore(new TokenSet { AuthCode = "KOD" });
            _http.Json(Tokens("A1", "R1")).Json("{\"content\":{\"clientId\":7,\"name\":\"Sklep\"}}").Json("{\"content\":{\"clientId\":7}}");
            var client = Client(store);

            var me = await client.WhoAmIAsync();
            await client.WhoAmIAsync();

            Assert.Equal("Sklep", me.Name);
            // The token request is authenticated with Basic credentials: the client id and secret
            // joined by a colon, then base64-encoded.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("7:" + Secret)), _http.Calls[0].Header("Authorization"));
            Assert.Equal("authorization_code", (string)JObject.Parse(_http.Calls[0].Body)["grantType"]);
            Assert.Equal("KOD", (string)JObject.Parse(_http.Calls[0].Body)["token"]);
            Assert.Equal("/rest/api/whoami/", Path(2));
            Assert.Equal("Bearer A1", _http.Last.Header("Authorization"));
            Assert.Equal("R1", store.Load().RefreshToken);
            // The reply's +00:00 expiry should be stored as the same instant with a UTC kind.
            Assert.Equal(new DateTime(2026, 12, 22, 12, 0, 0, DateTimeKind.Utc), store.Load().AccessExpiresUtc);
            Assert.Equal(3, _http.Calls.Count);
        }

        [Fact]
        public async Task DictionariesAreReadFromTheirMaps()
        {
            // Six replies carry ids 0 to 5. The single item in each map then shows which reply it
            // got, and the recorded paths must follow the same order.
            for (int i = 0; i < 6; i++) _http.Json("[{\"id\":" + i + ",\"key\":\"K\",\"name\":\"N\"}]");
            var client = Client();
            var maps = new List<List<ApiloMapItem>>
            {
                await client.GetStatusMapAsync(), await client.GetPaymentTypeMapAsync(), await client.GetCarrierMapAsync(),
                await client.GetCarrierAccountMapAsync(), await client.GetPlatformMapAsync(), await client.GetDocumentTypeMapAsync(),
            };
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, maps.Select(m => m.Single().Id));
            Assert.Equal(new[] { "status", "payment", "carrier", "carrier-account", "platform", "documents" }.Select(m => "/rest/api/orders/" + m + "/map/"),
                _http.Calls.Select(c => c.Uri.AbsolutePath));
        }

        [Fact]
        public async Task OrdersAreReadByPageAllAndOne()
        {
            // Five replies: one for the single page, three pages for GetAllOrders, and one for the
            // single order.
            _http.Json("{\"orders\":[{\"id\":\"AL1\",\"status\":1}],\"totalCount\":1}")
                .Json("{\"orders\":[{\"id\":\"AL1\"},{\"id\":\"AL2\"}]}").Json("{\"orders\":[{\"id\":\"AL2\"},{\"id\":\"AL3\"}]}")
                .Json("{\"orders\":[{\"id\":\"AL4\"},{\"id\":\"AL5\"}]}").Json("{\"id\":\"AL2\",\"status\":7}");
            var client = Client();
            var query = new ApiloOrdersQuery { Sort = "orderedAtAsc", Limit = 2, Status = 7, UpdatedAfter = new DateTimeOffset(2026, 11, 1, 8, 0, 0, TimeSpan.FromHours(1)) };

            var page = await client.GetOrdersAsync(query);
            // With a limit of 2 and a cap of 4, the pages are read at offsets 0, 2 and 4. The
            // repeated AL2 is expected only once, and AL5 falls outside the cap, which gives AL1
            // to AL4.
            var all = await client.GetAllOrdersAsync(query, maxOrders: 4);
            var one = await client.GetOrderAsync("AL2");

            Assert.Equal(1, (int)page.Orders.Single().Extra["status"]);
            // Status goes out as orderStatus. The time keeps its +01:00 offset, with ':' and '+'
            // escaped.
            Assert.Equal("/rest/api/orders/?sort=orderedAtAsc&limit=2&offset=0&orderStatus=7&updatedAfter=2026-11-01T08%3A00%3A00%2B01%3A00", Path(0));
            Assert.Equal(new[] { "AL1", "AL2", "AL3", "AL4" }, all.Select(o => o.Id));
            Assert.Contains("offset=4", Path(3));
            // Paging must not change the caller's query object: its offset is still 0 afterwards.
            Assert.Equal(0, query.Offset);
            Assert.Equal(7, (int)one.Extra["status"]);
            Assert.Equal("/rest/api/orders/AL2/", Path(4));
        }

        [Fact]
        public async Task OrderStatusAndNoteAreChanged()
        {
            // The count of updates in the reply becomes the result: 1 gives true and 0 gives
            // false.
            _http.Json("{\"updates\":1}").Json("{\"updates\":0}").Json("{\"type\":1,\"comment\":\"Pilne\"}");
            var client = Client();
            Assert.True(await client.UpdateOrderStatusAsync("AL1", 10));
            Assert.False(await client.UpdateOrderStatusAsync("AL1", 10));
            var note = await client.AddOrderNoteAsync("AL1", 1, "Pilne");

            Assert.Equal(HttpMethod.Put, _http.Calls[0].Method);
            Assert.Equal("{\"status\":10}", _http.Calls[0].Body);
            Assert.Equal("/rest/api/orders/AL1/note/", Path(2));
            Assert.Equal("{\"type\":1,\"comment\":\"Pilne\"}", _http.Calls[2].Body);
            Assert.Equal("Pilne", (string)note["comment"]);
        }

        [Fact]
        public async Task ShipmentsAreListedAndCreated()
        {
            // Fields that have no property of their own travel in Extra, both when read and when
            // written. The create body holds only what was put into Extra.
            _http.Json("{\"list\":[{\"id\":5,\"tracking\":\"T5\"}],\"totalCount\":1}").Json("{\"id\":6,\"tracking\":\"T6\"}");
            var client = Client();
            var shipments = await client.GetOrderShipmentsAsync("AL1");
            var request = new ApiloCreateShipmentRequest();
            request.Extra["tracking"] = "T6";
            var created = await client.CreateOrderShipmentAsync("AL1", request);

            Assert.Equal("T5", (string)shipments.Single().Extra["tracking"]);
            Assert.Equal("/rest/api/orders/AL1/shipment/?offset=0&limit=512", Path(0));
            Assert.Equal("{\"tracking\":\"T6\"}", _http.Calls[1].Body);
            Assert.Equal(6, created.Id);
        }

        [Fact]
        public async Task FilesAndDocumentsGoUpAndDown()
        {
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4");
            // Six replies in order: upload, raw PDF download, plain document, then the invoice's
            // three calls (upload, document type map, document post).
            _http.Json("{\"uuid\":\"u-1\"}").Reply(r => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(pdf) })
                .Json("{\"id\":3}")
                .Json("{\"uuid\":\"u-2\"}").Json("[{\"id\":1,\"key\":\"RECEIPT\"},{\"id\":31,\"key\":\"e_invoice\"}]").Json("{\"id\":4,\"type\":31}");
            var client = Client();

            var media = await client.UploadMediaAsync(pdf, "fv.pdf");
            var back = await client.DownloadOrderMediaAsync("AL1", media.Uuid);
            await client.AddOrderDocumentAsync("AL1", new ApiloDocumentRequest { Number = "P/1", Type = 1, Media = "u-1" });
            // The invoice should upload its file again (u-2) and take the type id 31 from the
            // map's e_invoice entry. The gross amount 123 should become priceWithTax.
            var invoice = await client.AddOrderInvoiceAsync("AL1", "FV/1", "X1", 100m, 123m, "PLN", pdf, "fv.pdf");

            Assert.Equal("u-1", media.Uuid);
            Assert.Equal("application/pdf", _http.Calls[0].ContentType);
            Assert.Equal("%PDF-1.4", _http.Calls[0].Body);
            Assert.Equal(pdf, back);
            Assert.Equal("/rest/api/orders/AL1/media/u-1/", Path(1));
            var document = JObject.Parse(_http.Last.Body);
            Assert.Equal("u-2", (string)document["media"]);
            Assert.Equal(31, (int)document["type"]);
            Assert.Equal(123m, (decimal)document["priceWithTax"]);
            Assert.Equal(4, (int)invoice.Extra["id"]);
        }

        [Fact]
        public async Task WarehouseProductsAndPricesAreRead()
        {
            // A full page of 512 products makes the client ask for the next page. That page is
            // short, with 2 items, which ends the paging. Because id 512 appears on both pages,
            // 512 + 2 - 1 = 513 products are expected.
            var full = "{\"products\":[" + string.Join(",", Enumerable.Range(1, 512).Select(i => "{\"id\":" + i + "}")) + "]}";
            _http.Json("{\"products\":[{\"id\":2,\"sku\":\"KUB\"}]}").Json(full).Json("{\"products\":[{\"id\":512},{\"id\":513}]}")
                .Json("{\"list\":[{\"id\":1,\"name\":\"Detal\"}]}");
            var client = Client();

            var page = await client.GetProductsAsync(sku: "KUB", ean: "590");
            var all = await client.GetAllProductsAsync();
            var prices = await client.GetPricesAsync();

            Assert.Equal("/rest/api/warehouse/product/?offset=0&limit=512&sku=KUB&ean=590", Path(0));
            Assert.Equal("KUB", (string)page.Products.Single().Extra["sku"]);
            Assert.Equal(513, all.Count);
            Assert.Contains("offset=512", Path(2));
            Assert.Equal("Detal", (string)prices.Single().Extra["name"]);
        }

        [Fact]
        public async Task AnyOtherEndpointIsCalledWithTheToken()
        {
            // The DELETE is answered 204 with an empty body and should give null. The last reply
            // "x" is not JSON, but DownloadAsync should still return its raw bytes.
            _http.Json("{\"a\":1}").Json("{\"b\":2}").Json("{\"c\":3}").Json("{\"d\":4}").Reply(HttpStatusCode.NoContent, "").Json("x");
            var client = Client();
            // A query parameter with a null value is dropped, and the space in "a b" is encoded as
            // %20.
            Assert.Equal(1, (int)(await client.GetAsync<JObject>("/api/sale/", new Dictionary<string, string> { ["q"] = "a b", ["x"] = null }))["a"]);
            Assert.Equal(2, (int)(await client.PostAsync<JObject>("api/tags/", "{\"name\":\"n\"}"))["b"]);
            // A null property is left out of the serialized PUT body, which leaves {"v":1}.
            Assert.Equal(3, (int)(await client.PutAsync<JObject>("api/tags/1/", new { name = (string)null, v = 1 }))["c"]);
            Assert.Equal(4, (int)(await client.PatchAsync<JObject>("api/tags/1/", new { v = 2 }))["d"]);
            Assert.Null(await client.DeleteAsync<JObject>("api/tags/1/"));
            Assert.Equal(new byte[] { (byte)'x' }, await client.DownloadAsync("api/file/"));

            Assert.Equal("/rest/api/sale/?q=a%20b", Path(0));
            Assert.Equal("{\"name\":\"n\"}", _http.Calls[1].Body);
            Assert.Equal("{\"v\":1}", _http.Calls[2].Body);
            Assert.Equal(new[] { "GET", "POST", "PUT", "PATCH", "DELETE", "GET" }, _http.Calls.Select(c => c.Method.Method));
            // The stored token is valid throughout, so every call, including the download, carries
            // Bearer A0.
            Assert.All(_http.Calls, c => Assert.Equal("Bearer A0", c.Header("Authorization")));
        }

        [Fact]
        public async Task UnauthorizedForcesOneRefreshButNotTwiceWithinHalfAMinute()
        {
            // The first whoami gets a 401, refreshes with R0 (call 1) and repeats with A1 (call
            // 2). Ten seconds later a second 401 must not cause another refresh, because it comes
            // within half a minute of the last one.
            _http.Reply(HttpStatusCode.Unauthorized, "{}").Json(Tokens("A1", "R1")).Json("{\"content\":{\"name\":\"S\"}}")
                .Reply(HttpStatusCode.Unauthorized, "{\"message\":\"token\"}");
            var client = Client();
            Assert.Equal("S", (await client.WhoAmIAsync()).Name);
            Assert.Equal("R0", (string)JObject.Parse(_http.Calls[1].Body)["token"]);
            Assert.Equal("Bearer A1", _http.Calls[2].Header("Authorization"));

            _now = _now.AddSeconds(10);
            var ex = await Assert.ThrowsAsync<ApiloApiException>(() => client.WhoAmIAsync());
            Assert.Equal(401, ex.HttpStatus);
            // Four calls: the failed call, the refresh, the retry and the final 401. No token
            // request is added for the final 401.
            Assert.Equal(4, _http.Calls.Count);
        }

        [Fact]
        public async Task UnauthorizedForATokenAnotherCallerRenewedRepeatsOnTheNewOne()
        {
            var inFlight = new ManualResetEventSlim();
            var answer = new ManualResetEventSlim();
            // The first reply holds the first whoami inside the handler until the second whoami
            // has gone through 401, refresh and success.
            _http.Reply(r => { inFlight.Set(); answer.Wait(); return new HttpResponseMessage(HttpStatusCode.Unauthorized) { Content = new StringContent("{}") }; })
                .Reply(HttpStatusCode.Unauthorized, "{}").Json(Tokens("A1", "R1")).Json("{\"content\":{\"name\":\"S\"}}").Json("{\"content\":{\"name\":\"S\"}}");
            var client = Client();
            var first = Task.Run(() => client.WhoAmIAsync());
            inFlight.Wait();
            await client.WhoAmIAsync();
            answer.Set();

            // When its 401 for A0 is released, the first call should see that the stored token has
            // changed since it sent A0. It then repeats once with A1 (call 5) without refreshing
            // again.
            Assert.Equal("S", (await first).Name);
            Assert.Equal(5, _http.Calls.Count);
            Assert.Equal("Bearer A1", _http.Last.Header("Authorization"));
        }

        [Fact]
        public async Task TokenInsideTheMarginIsRefreshedFirst()
        {
            // Moves the clock to half a day before A0 expires. That is inside the refresh margin,
            // so the refresh should come before whoami.
            _now = _now.AddDays(19.5);
            _http.Json(Tokens("A1", "R1")).Json("{\"content\":{}}");
            await Client().WhoAmIAsync();
            Assert.Equal("refresh_token", (string)JObject.Parse(_http.Calls[0].Body)["grantType"]);
            Assert.Equal("A1", _store.Load().AccessToken);
        }

        [Fact]
        public async Task RefusedRefreshFallsBackToTheStoreThenTheCodeThenFails()
        {
            // Moves the clock 30 days ahead: the access token has expired, but R0 is still within
            // its 60 days.
            _now = _now.AddDays(30);
            var client = Client();
            _http.Reply(r =>
            {
                // Another process renews the pair in the store while this refresh is refused.
                _store.Save(new TokenSet { AccessToken = "A9", AccessExpiresUtc = _now.AddDays(-1), RefreshToken = "R9", AuthCode = "KOD" });
                return new HttpResponseMessage(HttpStatusCode.Unauthorized) { Content = new StringContent("{}") };
            }).Reply(HttpStatusCode.BadRequest, "{}").Reply(HttpStatusCode.Unauthorized, "{\"message\":\"kod zużyty\"}");

            var ex = await Assert.ThrowsAsync<ApiloAuthException>(() => client.WhoAmIAsync());
            // Expected order of attempts: the client's own refresh token, then the one found in
            // the store, then the authorization code. The last refusal ends in ApiloAuthException.
            Assert.Equal(new[] { "R0", "R9", "KOD" }, _http.Calls.Select(c => (string)JObject.Parse(c.Body)["token"]));
            Assert.Contains("kod zużyty", ex.InnerException.Message);
        }

        [Fact]
        public async Task LimitOutsideThePageSizeThrowsBeforeSending()
        {
            var client = Client();
            // A limit of 0 or a limit above the page size of 512 fails its argument check, and
            // nothing is sent.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.GetOrdersAsync(new ApiloOrdersQuery { Limit = 0 }));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.GetProductsAsync(limit: 513));
            Assert.Empty(_http.Calls);
        }

        [Fact]
        public async Task ErrorBodyReachesTheExceptionWithTheSecretMasked()
        {
            // The error body contains the client secret.
            _http.Reply(HttpStatusCode.BadRequest, "{\"message\":\"Zły klucz " + Secret + "\",\"code\":\"E42\"}");
            var ex = await Assert.ThrowsAsync<ApiloApiException>(() => Client().GetOrderAsync("AL1"));
            // The secret is replaced by *** and the API's error code is appended to the message.
            Assert.Equal("Zły klucz *** (kod E42)", ex.ApiMessage);
            // The operation names the method and the path relative to the base URL, without
            // /rest/.
            Assert.Equal("GET api/orders/AL1/", ex.Operation);
            Assert.DoesNotContain(Secret, ex.Body);
        }

        [Fact]
        public async Task InvoiceWithoutTheInvoiceTypeInTheMapFails()
        {
            // The type map has no e_invoice entry. After the upload and the map read, the invoice
            // fails before any document is posted, so only 2 calls are made.
            _http.Json("{\"uuid\":\"u-1\"}").Json("[{\"id\":1,\"key\":\"RECEIPT\"}]");
            var ex = await Assert.ThrowsAsync<ApiloApiException>(() => Client().AddOrderInvoiceAsync("AL1", "FV/1", "X", 1m, 1m, "PLN", new byte[] { 1 }, "f.pdf"));
            Assert.Contains("E_INVOICE", ex.Message);
            Assert.Equal(2, _http.Calls.Count);
        }
    }
}

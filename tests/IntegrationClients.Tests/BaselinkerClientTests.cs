/*
 * Tests BaselinkerClient end to end against a RecordingHandler, which answers each request with
 * the next queued reply and records the request. Each test queues replies with Ok or Json, calls
 * client methods, and then checks two things: what the client parsed, and what it sent. The sent
 * side is read by decoding the recorded form body into its method and parameters fields. The order
 * of client calls in a test must match the order of queued replies, because replies are consumed
 * one per request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using IntegrationClients.Baselinker;
using Newtonsoft.Json.Linq;

namespace IntegrationClients.Tests
{
    public class BaselinkerClientTests
    {
        /// <summary>
        /// Used in the X-BLToken header check and inside a server error message, where the client
        /// must replace it with *** before exposing it.
        /// </summary>
        private const string Token = "1234567-7654321-ABCDEFGHIJKLMNOPQRSTUV";
        /// <summary>
        /// Shared by every call in one test, so Calls[i] is the i-th request sent, across all
        /// client methods used in that test.
        /// </summary>
        private readonly RecordingHandler _http = new RecordingHandler();
        /// <summary>
        /// Filled by the Delay option below instead of really waiting, so tests can assert retry
        /// pauses by value and run instantly.
        /// </summary>
        private readonly List<TimeSpan> _waits = new List<TimeSpan>();

        /// <summary>
        /// With RequestsPerMinute set to 0, no pacing waits show up in these tests, so any entry in
        /// _waits comes from a retry, as in the limit test.
        /// </summary>
        private BaselinkerClient Client() => new BaselinkerClient(Token, new BaselinkerClientOptions
        {
            RequestsPerMinute = 0,
            Endpoint = "http://bl.test/connector.php",
            Delay = (t, ct) => { _waits.Add(t); return Task.CompletedTask; },
        }, _http);

        /// <summary>
        /// Returns this so replies can be chained; each call queues exactly one reply for one
        /// future request.
        /// </summary>
        private BaselinkerClientTests Json(string body) { _http.Json(body); return this; }
        /// <summary>
        /// Wraps fields in a success envelope, for example Ok("\"x\":1") gives
        /// {"status":"SUCCESS","x":1}, and Ok("") gives {"status":"SUCCESS"} because the length
        /// check avoids a trailing comma.
        /// </summary>
        private BaselinkerClientTests Ok(string fields) => Json("{\"status\":\"SUCCESS\"" + (fields.Length > 0 ? "," + fields : "") + "}");

        /// <summary>
        /// Splits the body on &amp; and =, unescaping only values. This works because the client
        /// percent-encodes &amp; and = inside values, as the body check in the first test shows.
        /// </summary>
        private static Dictionary<string, string> Form(RecordingHandler.Call call) => call.Body.Split('&')
            .Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));

        private string Method(int i) => Form(_http.Calls[i])["method"];
        /// <summary>
        /// Parses the parameters field as JSON so tests can compare it whole or read single keys.
        /// </summary>
        private JObject Sent(int i) => JObject.Parse(Form(_http.Calls[i])["parameters"]);

        /// <summary>
        /// Each order gets order_id and the chosen cursor field set to the same i, for example
        /// Orders("date_add", 100, 2) yields ids 100 and 101 with date_add 100 and 101.
        /// </summary>
        private static string Orders(string field, int from, int count) =>
            "\"orders\":[" + string.Join(",", Enumerable.Range(from, count).Select(i => "{\"order_id\":" + i + ",\"" + field + "\":" + i + "}")) + "]";

        [Fact]
        public async Task AnyMethodIsCalledRawTypedOrThrown()
        {
            // Four replies for the four calls below, in order: a success, a typed success, an
            // ERROR that throws, and an ERROR read raw.
            Ok("\"x\":1").Ok("\"inventories\":[{\"inventory_id\":3}]")
                .Json("{\"status\":\"ERROR\",\"error_code\":\"ERROR_BAD_TOKEN\",\"error_message\":\"Zły token " + Token + "\"}")
                .Json("{\"status\":\"ERROR\",\"error_code\":\"ERROR_X\",\"error_message\":\"x\"}");
            var client = Client();

            // The null property b is left out of the sent JSON, while a's & and = are
            // percent-encoded, giving the body asserted below.
            Assert.Equal(1, (int)(await client.CallAsync("getX", new { a = "&=", b = (string)null }))["x"]);
            // A string argument is sent as the parameters JSON text itself, not re-serialised as a
            // string value.
            var typed = await client.CallAsync<JObject>("getInventories", "{\"q\":1}");
            var ex = await Assert.ThrowsAsync<BaselinkerApiException>(() => client.CallAsync("getOrders"));
            // CallRawAsync returns the ERROR envelope with IsSuccess false instead of throwing as
            // CallAsync does.
            var raw = await client.CallRawAsync("getY");

            Assert.Equal(Token, _http.Calls[0].Header("X-BLToken"));
            Assert.Equal("application/x-www-form-urlencoded", _http.Calls[0].ContentType);
            Assert.Equal("method=getX&parameters=%7B%22a%22%3A%22%26%3D%22%7D", _http.Calls[0].Body);
            Assert.Equal("{\"q\":1}", Sent(1).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(3, (int)typed["inventories"][0]["inventory_id"]);
            Assert.Equal("ERROR_BAD_TOKEN", ex.ErrorCode);
            // The token inside the server's error_message is masked to ***, so exceptions do not
            // carry it.
            Assert.Equal("Zły token ***", ex.ErrorMessage);
            Assert.Equal("getOrders", ex.Method);
            Assert.False(raw.IsSuccess);
            Assert.Equal("ERROR_X", raw.ErrorCode);
            // A call with no parameters sends the empty object {}.
            Assert.Equal("{}", Form(_http.Calls[3])["parameters"]);
        }

        [Fact]
        public async Task CatalogueListsAreRead()
        {
            // Four catalogue replies; the price group type Dependent_On_Price_Group is what makes
            // IsDependent true below.
            Ok("\"inventories\":[{\"inventory_id\":307,\"name\":\"Główny\"}]").Ok("\"price_groups\":[{\"price_group_id\":105,\"price_group_type\":\"Dependent_On_Price_Group\"}]")
                .Ok("\"text_field_keys\":{\"name\":\"Nazwa\"}").Ok("\"extra_fields\":[{\"extra_field_id\":1}]");
            var client = Client();
            Assert.Equal("Główny", (await client.GetInventoriesAsync()).Single().Name);
            Assert.True((await client.GetInventoryPriceGroupsAsync()).Single().IsDependent);
            Assert.Equal("Nazwa", (await client.GetInventoryAvailableTextFieldKeysAsync("307"))["name"]);
            Assert.Equal(1, (int)(await client.GetInventoryExtraFieldsAsync()).Single()["extra_field_id"]);
            // Only the text field keys call takes an inventory, sent as the string "307".
            Assert.Equal("307", (string)Sent(2)["inventory_id"]);
            Assert.Equal(new[] { "getInventories", "getInventoryPriceGroups", "getInventoryAvailableTextFieldKeys", "getInventoryExtraFields" },
                Enumerable.Range(0, 4).Select(Method));
        }

        [Fact]
        public async Task ProductsAreAddedListedAndRead()
        {
            // Replies in order: the add, one list page that has a non-numeric key "x", three pages
            // for the paged read (the last an empty array), then a data reply.
            Ok("\"product_id\":1004").Ok("\"products\":{\"1001\":{\"sku\":\"KUB\"},\"x\":{}}")
                .Ok("\"products\":{\"1001\":{},\"1002\":{}}").Ok("\"products\":{\"1002\":{},\"1003\":{}}").Ok("\"products\":[]")
                .Ok("\"products\":{\"1001\":{\"sku\":\"KUB\",\"stock\":{\"bl_1\":4},\"text_fields\":{\"name\":\"Kubek\"}}}");
            var client = Client();

            var added = await client.AddInventoryProductAsync(new Dictionary<string, object> { ["inventory_id"] = "307", ["sku"] = "TAL", ["ean"] = null });
            var page = await client.GetInventoryProductsListAsync("307", 2, includeVariants: true);
            // Pages until the empty products array; 1002 comes back on two pages but appears once,
            // so results are merged by product id.
            var all = await client.GetAllInventoryProductsAsync("307");
            var data = await client.GetInventoryProductsDataAsync("307", new long[] { 1001 });

            Assert.Equal(1004, (long)added["product_id"]);
            // A null entry in a dictionary argument is sent as JSON null, unlike the null property
            // of an anonymous object in the first test.
            Assert.Equal("{\"inventory_id\":\"307\",\"sku\":\"TAL\",\"ean\":null}", Sent(0).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("KUB", page[1001].Sku);
            // The "x" key cannot be a product id, so only 1001 is kept in the page.
            Assert.Equal(1001, page.Single().Key);
            Assert.Equal(2, (int)Sent(1)["page"]);
            Assert.True((bool)Sent(1)["include_variants"]);
            Assert.Equal(new long[] { 1001, 1002, 1003 }, all.Select(p => p.Id));
            // Sent(2) is the first page of the full read, which leaves include_variants out
            // entirely.
            Assert.Null(Sent(2)["include_variants"]);
            Assert.Equal(1001, data.Single().Id);
            Assert.Equal(4, data.Single().Stock["bl_1"]);
            // Fields without a typed property, such as text_fields, stay available through Extra.
            Assert.Equal("Kubek", (string)data.Single().Extra["text_fields"]["name"]);
        }

        [Fact]
        public async Task StockIsReadByPageAndAllAndUpdated()
        {
            // Five replies: one stock page, two for the full stock read, one update with warnings,
            // and a counter 2 reply that no request consumes.
            Ok("\"products\":{\"5\":{\"product_id\":5,\"variants\":{\"6\":{\"bl_1\":2}}}}").Ok("\"products\":{\"5\":{}}").Ok("\"products\":{\"5\":{}}")
                .Ok("\"counter\":1,\"warnings\":{\"9\":\"brak\"}").Ok("\"counter\":2");
            var client = Client();

            var page = await client.GetInventoryProductsStockAsync("307", 3);
            // The second page repeats product 5, so nothing new is found and paging stops with one
            // product after two requests.
            var all = await client.GetAllInventoryProductsStockAsync("307");
            var outcome = await client.UpdateInventoryProductsStockWithWarningsAsync("307",
                new Dictionary<long, IDictionary<string, int>> { [5] = new Dictionary<string, int> { ["bl_1"] = 7 }, [9] = new Dictionary<string, int> { ["bl_1"] = 1 } });
            // An empty map sends no request and returns 0, which is why the counter 2 reply stays
            // unused and four calls are recorded.
            var counter = await client.UpdateInventoryProductsStockAsync("307", new Dictionary<long, IDictionary<string, int>>());

            Assert.Equal(2, page[5].Variants["6"]["bl_1"]);
            Assert.Equal(3, (int)Sent(0)["page"]);
            Assert.Single(all);
            // Product ids become JSON object keys, with each warehouse quantity nested under its
            // product.
            Assert.Equal("{\"inventory_id\":\"307\",\"products\":{\"5\":{\"bl_1\":7},\"9\":{\"bl_1\":1}}}", Sent(3).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(1, outcome.Counter);
            Assert.Equal("brak", outcome.Warnings[9]);
            Assert.Equal(0, counter);
            Assert.Equal(4, _http.Calls.Count);
        }

        [Fact]
        public async Task PricesAreUpdated()
        {
            // The first reply sends warnings as an empty array and the second as an object whose
            // value is itself an object.
            Ok("\"counter\":1,\"warnings\":[]").Ok("\"counter\":1,\"warnings\":{\"8\":{\"kod\":1}}");
            var client = Client();
            var prices = new Dictionary<long, IDictionary<string, decimal>> { [5] = new Dictionary<string, decimal> { ["105"] = 19.99m } };
            Assert.Equal(1, await client.UpdateInventoryProductsPricesAsync("307", prices));
            var outcome = await client.UpdateInventoryProductsPricesWithWarningsAsync("307", prices);
            // The WithWarnings variant calls the same API method as the counter-only variant.
            Assert.Equal("updateInventoryProductsPrices", Method(1));
            Assert.Equal(19.99m, (decimal)Sent(0)["products"]["5"]["105"]);
            // A non-string warning value is kept as its compact JSON text.
            Assert.Equal("{\"kod\":1}", outcome.Warnings[8]);
        }

        [Fact]
        public async Task OrdersStatusesSourcesAndPaymentsAreRead()
        {
            // The sources reply holds a non-numeric id "x" and a non-object entry "bad"; both are
            // skipped, leaving one source.
            Ok("\"orders\":[{\"order_id\":7,\"date_add\":86400,\"products\":[{\"order_product_id\":1,\"quantity\":2}]}]")
                .Ok("\"statuses\":[{\"id\":1051,\"name\":\"Nowe\"}]").Ok("\"sources\":{\"shop\":{\"1\":\"Sklep\",\"x\":\"?\"},\"bad\":1}")
                .Ok("\"payments\":[{\"paid_after\":74.79}]");
            var client = Client();

            var order = (await client.GetOrdersAsync(new GetOrdersRequest { StatusId = 1051, GetUnconfirmedOrders = true })).Single();
            var statuses = await client.GetOrderStatusListAsync();
            var sources = await client.GetOrderSourcesAsync();
            var payments = await client.GetOrderPaymentsHistoryAsync(7);

            // Only request properties that were set are sent, so null filters do not appear.
            Assert.Equal("{\"get_unconfirmed_orders\":true,\"status_id\":1051}", Sent(0).ToString(Newtonsoft.Json.Formatting.None));
            // date_add is unix seconds: 86400 seconds is one day after the epoch.
            Assert.Equal(new DateTimeOffset(1970, 1, 2, 0, 0, 0, TimeSpan.Zero), order.DateAddUtc);
            Assert.Null(order.DateConfirmedUtc);
            Assert.Equal(2, order.Products.Single().Quantity);
            Assert.Equal("Nowe", statuses.Single().Name);
            var source = sources.Single();
            Assert.Equal(("shop", 1L, "Sklep"), (source.Type, source.Id, source.Name));
            Assert.Equal(74.79m, payments.Single().PaidAfter);
            // The payments history request always asks for the full history in this call.
            Assert.True((bool)Sent(3)["show_full_history"]);
        }

        [Fact]
        public async Task OrdersAreChanged()
        {
            Ok("").Ok("").Ok("");
            var client = Client();
            await client.SetOrderStatusAsync(7, 1053);
            await client.SetOrderFieldsAsync(7, new Dictionary<string, object> { ["admin_comments"] = "VIP", ["extra_field_1"] = null });
            await client.SetOrderProductFieldsAsync(7, 9, new Dictionary<string, object> { ["quantity"] = 3, ["order_product_id"] = 1 });
            Assert.Equal("{\"order_id\":7,\"status_id\":1053}", Sent(0).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("{\"order_id\":7,\"admin_comments\":\"VIP\",\"extra_field_1\":null}", Sent(1).ToString(Newtonsoft.Json.Formatting.None));
            // The order product id argument 9 overrides the order_product_id 1 in the field map,
            // and order_id is placed first.
            Assert.Equal("{\"order_id\":7,\"quantity\":3,\"order_product_id\":9}", Sent(2).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(new[] { "setOrderStatus", "setOrderFields", "setOrderProductFields" }, Enumerable.Range(0, 3).Select(Method));
        }

        [Fact]
        public async Task JournalIsReadFromACursor()
        {
            Ok("\"logs\":[{\"log_id\":504,\"log_type\":18,\"order_id\":7,\"date\":1}]");
            var logs = await Client().GetJournalListAsync(0, new[] { 18 }, 7);
            Assert.Equal(504, logs.Single().LogId);
            // A starting cursor of 0 is sent as last_log_id 1, with the type filter as an array.
            Assert.Equal("{\"last_log_id\":1,\"log_type\":[18],\"order_id\":7}", Sent(0).ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public async Task CouriersPackagesAndLabelsAreHandled()
        {
            // Nine replies in order; the final empty label makes the second GetLabelAsync return
            // null.
            Ok("\"couriers\":[{\"code\":\"dpd\"}]").Ok("\"fields\":[]").Ok("\"accounts\":[{\"id\":\"41\"}]")
                .Ok("\"package_id\":1,\"package_number\":\"DPD1\",\"courier_inner_number\":\"IN1\"").Ok("\"package_id\":2,\"package_number\":\"620\"")
                .Ok("\"packages\":[{\"package_id\":1,\"courier_package_nr\":\"DPD1\"}]").Ok("\"extension\":\"pdf\",\"label\":\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF")) + "\"")
                .Ok("").Ok("\"label\":\"\"");
            var client = Client();

            Assert.Equal("dpd", (await client.GetCouriersListAsync()).Single().Code);
            Assert.NotNull((await client.GetCourierFieldsAsync("dpd"))["fields"]);
            Assert.Equal("41", (string)(await client.GetCourierAccountsAsync("dpd"))["accounts"][0]["id"]);
            var created = await client.CreatePackageAsync(new BlCreatePackageRequest { OrderId = 7, CourierCode = "dpd", AccountId = "41" });
            var manual = await client.CreatePackageManualAsync(7, "inpost", "620");
            var packages = await client.GetOrderPackagesAsync(7);
            var label = await client.GetLabelAsync("dpd", 1);
            await client.DeleteCourierPackageAsync("dpd", 1);

            Assert.Equal("IN1", created.CourierInnerNumber);
            // Sent(4) is the manual package request: order, courier code and the given number
            // only.
            Assert.Equal("{\"order_id\":7,\"courier_code\":\"inpost\",\"package_number\":\"620\"}", Sent(4).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(2, manual.PackageId);
            Assert.Equal("DPD1", packages.Single().CourierPackageNr);
            // The base64 label is decoded to bytes alongside its file extension.
            Assert.Equal(("pdf", "%PDF"), (label.Extension, Encoding.ASCII.GetString(label.Content)));
            Assert.Equal("{\"courier_code\":\"dpd\",\"package_id\":1}", Sent(7).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Null(await client.GetLabelAsync("dpd", 1));
        }

        [Fact]
        public async Task InvoicesAreAddedFiledListedAndDownloaded()
        {
            // Five replies; the last has no invoice field, so the second file download returns
            // null.
            Ok("\"invoice_id\":11").Ok("").Ok("\"invoices\":[{\"invoice_id\":11,\"number\":\"FV/1/2026\"}]")
                .Ok("\"invoice\":\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF")) + "\",\"invoice_number\":\"FV/1/2026\"").Ok("");
            var client = Client();

            var id = await client.AddInvoiceAsync(7, 15);
            await client.AddOrderInvoiceFileAsync(id, Encoding.ASCII.GetBytes("%PDF"), "EXT/1");
            var invoices = await client.GetInvoicesAsync(new GetInvoicesRequest { OrderId = 7 });
            var file = await client.GetInvoiceFileAsync(id);

            Assert.Equal(11, id);
            Assert.Equal("{\"order_id\":7,\"series_id\":15}", Sent(0).ToString(Newtonsoft.Json.Formatting.None));
            // The file is sent as data: followed by base64, and the four bytes %PDF encode to
            // JVBERg==.
            Assert.Equal("data:JVBERg==", (string)Sent(1)["external_file"]);
            Assert.Equal("FV/1/2026", invoices.Single().Number);
            Assert.Equal(("FV/1/2026", "%PDF"), (file.Number, Encoding.ASCII.GetString(file.Content)));
            Assert.Null(await client.GetInvoiceFileAsync(id));
            // Empty content is rejected with ArgumentException; no reply is left for it to
            // consume.
            await Assert.ThrowsAsync<ArgumentException>(() => client.AddOrderInvoiceFileAsync(id, new byte[0], null));
        }

        [Theory]
        [InlineData(OrdersPaging.Id, "order_id", "id_from")]
        [InlineData(OrdersPaging.DateAdd, "date_add", "date_from")]
        [InlineData(OrdersPaging.DateConfirmed, "date_confirmed", "date_confirmed_from")]
        public async Task AllOrdersMoveTheCursorChosenByPaging(OrdersPaging paging, string field, string cursor)
        {
            // Pages of 100, 100 and 5. Each later page starts at the previous page's last cursor
            // value, so entries 100 and 199 come twice and are de-duplicated, giving 1 to 203. The
            // short third page ends paging.
            Ok(Orders(field, 1, 100)).Ok(Orders(field, 100, 100)).Ok(Orders(field, 199, 5));
            var all = await Client().GetAllOrdersAsync(new GetOrdersRequest { StatusId = 1 }, paging);
            Assert.Equal(Enumerable.Range(1, 203).Select(i => (long)i), all.Select(o => o.OrderId));
            Assert.Null(Sent(0)[cursor]);
            // The cursor sent is the last value of the previous page: 100 after the first page,
            // 199 after the second.
            Assert.Equal(new long[] { 100, 199 }, new[] { (long)Sent(1)[cursor], (long)Sent(2)[cursor] });
        }

        [Fact]
        public async Task AllOrdersStopOnNothingNewOrMaxOrders()
        {
            // The first full read gets 1..100 twice; the repeat adds nothing new, so it stops at
            // 100. The second gets 1..100 then 101..200 and is cut to maxOrders 150, making four
            // requests in all.
            Ok(Orders("order_id", 1, 100)).Ok(Orders("order_id", 1, 100)).Ok(Orders("order_id", 1, 100)).Ok(Orders("order_id", 101, 100));
            var client = Client();
            Assert.Equal(100, (await client.GetAllOrdersAsync(null)).Count);
            Assert.Equal(150, (await client.GetAllOrdersAsync(null, maxOrders: 150)).Count);
            Assert.Equal(4, _http.Calls.Count);
        }

        [Fact]
        public async Task JournalAndInvoicesPageByTheirCursors()
        {
            // Log ids 10 to 109, a full page of 100.
            var logs = "\"logs\":[" + string.Join(",", Enumerable.Range(10, 100).Select(i => "{\"log_id\":" + i + "}")) + "]";
            // Integer division makes pairs of invoices share a date_add, so invoice 100 has
            // date_add 1050.
            var invoices = "\"invoices\":[" + string.Join(",", Enumerable.Range(1, 100).Select(i => "{\"invoice_id\":" + i + ",\"date_add\":" + (1000 + i / 2) + "}")) + "]";
            Ok(logs).Ok("\"logs\":[{\"log_id\":110}]").Ok(invoices).Ok("\"invoices\":[{\"invoice_id\":100,\"date_add\":1050},{\"invoice_id\":101,\"date_add\":1050}]");
            var client = Client();

            // 100 logs plus log 110 give 101 entries, and next is the last id plus one, 111.
            var (entries, next) = await client.GetJournalAllAsync(10);
            var all = await client.GetAllInvoicesAsync(new GetInvoicesRequest { SeriesId = 15 });

            Assert.Equal(101, entries.Count);
            Assert.Equal(111, next);
            // The second journal request starts from 110, one past the last id 109 of the first
            // page.
            Assert.Equal(110, (long)Sent(1)["last_log_id"]);
            Assert.Equal(101, all.Count);
            // Invoice paging resumes from the last date_add, 1050; the repeated invoice 100 is
            // dropped, so 101 invoices remain.
            Assert.Equal(1050, (long)Sent(3)["date_from"]);
        }

        [Fact]
        public async Task LimitErrorPausesAndRetriesAtMostRateLimitRetries()
        {
            const string limit = "{\"status\":\"ERROR\",\"error_code\":\"ERROR_QUERY_LIMIT_EXCEEDED\"}";
            // The first GetOrders hits the limit once and then succeeds; the second hits it three
            // times in a row.
            _http.Json(limit).Json("{\"status\":\"SUCCESS\",\"orders\":[]}").Json(limit).Json(limit).Json(limit);
            var client = Client();
            await client.GetOrdersAsync(null);
            var ex = await Assert.ThrowsAsync<BaselinkerApiException>(() => client.GetOrdersAsync(null));
            Assert.Equal("ERROR_QUERY_LIMIT_EXCEEDED", ex.ErrorCode);
            Assert.Equal(5, _http.Calls.Count);
            // Each limit error pauses 65 seconds: one pause for the first call and two for the
            // second, which then throws on its third limit reply.
            Assert.Equal(Enumerable.Repeat(TimeSpan.FromSeconds(65), 3), _waits);
        }

        [Fact]
        public async Task UpdatesGoInChunksOfAThousand()
        {
            Ok("\"counter\":1000,\"warnings\":{\"1\":\"a\"}").Ok("\"counter\":4,\"warnings\":{\"1001\":\"b\"}");
            // 1005 products, one over a single chunk of 1000.
            var stock = Enumerable.Range(1, 1005).ToDictionary(i => (long)i, i => (IDictionary<string, int>)new Dictionary<string, int> { ["bl_1"] = i });
            var outcome = await Client().UpdateInventoryProductsStockWithWarningsAsync("307", stock);
            // Counters from both chunks are added, 1000 plus 4, and their warnings are merged into
            // one map.
            Assert.Equal(1004, outcome.Counter);
            Assert.Equal(new Dictionary<long, string> { [1] = "a", [1001] = "b" }, outcome.Warnings);
            Assert.Equal(new[] { 1000, 5 }, new[] { ((JObject)Sent(0)["products"]).Count, ((JObject)Sent(1)["products"]).Count });
        }

        [Fact]
        public async Task PageZeroThrowsBeforeSending()
        {
            var client = Client();
            // Page numbers start at 1; page 0 throws before any request, as the empty Calls
            // confirms.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.GetInventoryProductsListAsync("307", 0));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.GetInventoryProductsStockAsync("307", 0));
            Assert.Empty(_http.Calls);
        }

        [Fact]
        public async Task LabelAndInvoiceFileMayCarryTheDataPrefix()
        {
            // A label or invoice string may start with data:, which is removed before base64
            // decoding.
            var data = "\"data:" + Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF")) + "\"";
            Ok("\"label\":" + data).Ok("\"invoice\":" + data);
            var client = Client();
            Assert.Equal("%PDF", Encoding.ASCII.GetString((await client.GetLabelAsync("dpd", 1)).Content));
            Assert.Equal("%PDF", Encoding.ASCII.GetString((await client.GetInvoiceFileAsync(1)).Content));
        }
    }
}

/*
 * Drives VelnofenClient against RecordingHandler and checks the exact paths, query strings,
 * headers and JSON bodies it sends, and how it maps replies, errors and token expiry. Each test
 * queues replies in the order the client should request them and then reads the recorded calls by
 * index, so an extra or missing request shows up as the handler's exception or a wrong index.
 * SignedIn spends one sign-in and one audit-log post and then clears Calls, so later indices start
 * at the first call under test. Log lines are collected as the level followed by the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using IntegrationClients.Velnofen;
using Newtonsoft.Json.Linq;

namespace IntegrationClients.Tests
{
    public class VelnofenClientTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with an empty reply queue
        /// and call list.
        /// </summary>
        private readonly RecordingHandler _http = new RecordingHandler();
        private readonly List<string> _log = new List<string>();

        /// <summary>
        /// The base address carries a path segment, and every asserted path keeps it as
        /// /velnofen/api/. The log hook writes the level first, which is what the StartsWith checks
        /// match.
        /// </summary>
        private VelnofenClient Client() => new VelnofenClient("http://wms.test/velnofen", "sklep", "haslo", _http) { LogHook = (m, l) => _log.Add(l + " " + m) };

        /// <summary>
        /// The expiry is now plus validFor in round-trip format; the refresh test passes 30 seconds
        /// to get a token the client treats as close to expiry, while one hour lasts the whole
        /// test.
        /// </summary>
        private static string Token(string access, TimeSpan validFor, string refresh = "R1") =>
            "{\"accessToken\":\"" + access + "\",\"created\":\"" + DateTime.UtcNow.ToString("o") + "\",\"expires\":\"" + DateTime.UtcNow.Add(validFor).ToString("o") + "\",\"refreshToken\":\"" + refresh + "\"}";

        /// <summary>A client already signed in, with the sign-in call left out of the recorded calls.</summary>
        private async Task<VelnofenClient> SignedIn()
        {
            // Two replies: the token for the sign-in the first call triggers, then "null" for the
            // audit-log post itself.
            _http.Json(Token("A1", TimeSpan.FromHours(1))).Json("null");
            var client = Client();
            await client.PostAuditLogAsync();
            // Both queued replies are used up here, so the test's own replies start on a clean
            // queue.
            _http.Calls.Clear();
            return client;
        }

        /// <summary>
        /// PathAndQuery keeps the escaped form, so asserts compare encodings such as %2C for a
        /// comma and %3A for a colon.
        /// </summary>
        private string Url(int i) => _http.Calls[i].Uri.PathAndQuery;
        /// <summary>
        /// Parses the recorded body; a call sent without content has a null body and cannot be
        /// parsed.
        /// </summary>
        private JToken Sent(int i) => JToken.Parse(_http.Calls[i].Body);

        [Fact]
        public async Task SignInServesManyCallsAndIsLogged()
        {
            // Three replies for three calls: one sign-in then two reads.
            _http.Json(Token("A1", TimeSpan.FromHours(1))).Json("[]").Json("[]");
            var client = Client();
            await client.GetAssortmentsAsync();
            await client.GetDocumentsAsync();

            Assert.Equal("/velnofen/api/Token/Authenticate", Url(0));
            Assert.Equal("{\"userName\":\"sklep\",\"password\":\"haslo\"}", _http.Calls[0].Body);
            Assert.Null(_http.Calls[0].Header("Authorization"));
            // Both later calls carry the same bearer token from the single sign-in.
            Assert.All(_http.Calls.Skip(1), c => Assert.Equal("Bearer A1", c.Header("Authorization")));
            // Three calls in all proves the second read did not sign in again.
            Assert.Equal(3, _http.Calls.Count);
            // Exactly one log entry, the sign-in, so successful reads are not logged.
            Assert.StartsWith("0 Velnofen: zalogowano", Assert.Single(_log));
        }

        [Fact]
        public async Task AssortmentsAreReadCreatedAndStocked()
        {
            var client = await SignedIn();
            // Four replies match the four calls below, in order.
            _http.Json("[{\"id\":\"1\",\"symbol\":\"KUB-001\"}]").Json("[{\"feniksAssortmentId\":4,\"externalIdentifier\":\"2001\",\"state\":0}]")
                .Json("{\"assortmentSetId\":3,\"setItems\":[{\"itemSymbol\":\"KUB-001\",\"itemQuantity\":1.5}]}").Json("[{\"assortmentSymbol\":\"KUB-001\",\"totalQuantity\":40}]");

            Assert.Equal("KUB-001", (await client.GetAssortmentsAsync(1, 2)).Single().Symbol);
            Assert.Equal(4, (await client.CreateAssortmentsAsync(new List<VelnofenCreateAssortment> { new VelnofenCreateAssortment { Symbol = "TAL", ExternalId = "2001" } })).Single().FeniksAssortmentId);
            Assert.Equal(1.5, (await client.GetAssortmentSetItemsAsync(3)).SetItems.Single().ItemQuantity);
            Assert.Equal(40f, (await client.GetAssortmentsCurrentStockAsync("KUB-001,KUB-002", includeEmptyStock: true)).Single().TotalQuantity);

            // location=PL is appended when the caller gives no location.
            Assert.Equal("/velnofen/api/Data/Get/Assortments?assortmentTypeIds=1&warehouseIds=2&location=PL", Url(0));
            // The first element of the posted array, serialized with camelCase names.
            Assert.Equal("{\"symbol\":\"TAL\",\"externalId\":\"2001\"}", Sent(1)[0].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("/velnofen/api/Data/Get/AssortmentSetItems?assortmentId=3&location=PL", Url(2));
            // The comma in the symbol list is escaped, and the boolean goes out in lowercase under
            // _includeEmptyStock.
            Assert.Equal("/velnofen/api/Data/Get/AssortmentsCurrentStock?assortmentSymbols=KUB-001%2CKUB-002&_includeEmptyStock=true&location=PL", Url(3));
        }

        [Fact]
        public async Task WarehouseDocumentsAreReadAndSentToRealization()
        {
            var client = await SignedIn();
            // The document reply spells its list "documentPostion", which still fills
            // DocumentPositions; the last reply is an empty body for the post.
            _http.Json("{\"id\":\"502\",\"documentPostion\":[{\"assortmentSymbol\":\"KUB\"}]}").Json("[{\"id\":\"501\"}]").Json("[{\"id\":\"502\",\"status\":\"1\"}]").Json("");

            Assert.Equal("KUB", (await client.GetDocumentAsync(502, orderNumber: "ZAM-1")).DocumentPositions.Single().AssortmentSymbol);
            Assert.Equal("501", (await client.GetDocumentsAsync(2, 3, "501,502")).Single().Id);
            // A UTC date reaches the query in round-trip format ending in Z, with its colons
            // escaped (see Url(2)).
            Assert.Equal("1", (await client.GetDocumentsStatusesAsync(dateFrom: new DateTime(2026, 12, 5, 0, 0, 0, DateTimeKind.Utc))).Single().Status);
            await client.SendDocumentToRealizationAsync(new VelnofenZoneCompletionWorkflow { IsMultiUserAllowed = true }, 502);

            // The query order is docids, location, then ordernumber.
            Assert.Equal("/velnofen/api/Data/Get/Document?docids=502&location=PL&ordernumber=ZAM-1", Url(0));
            Assert.Equal("/velnofen/api/Data/Get/Documents?doctypeids=2&statusids=3&docids=501%2C502&location=PL", Url(1));
            Assert.Equal("/velnofen/api/Data/Get/Documents/Statuses?dateFrom=2026-12-05T00%3A00%3A00.0000000Z&location=PL", Url(2));
            Assert.Equal("/velnofen/api/Data/Post/Document/LK/ToRealization?docid=502&location=PL", Url(3));
            Assert.True((bool)Sent(3)["isMultiUserAllowed"]);
        }

        [Fact]
        public async Task ReportsAreRead()
        {
            var client = await SignedIn();
            _http.Json("[{\"itemSymbol\":\"KUB-001\",\"availableQuantity\":35}]").Json("[{\"itemSymbol\":\"KARTON\"}]");
            Assert.Equal("35", (await client.GetStockReportAsync("daily")).Single().AvailableQuantity);
            // A given location replaces the default, here DE instead of PL.
            Assert.Equal("KARTON", (await client.GetUsedShippingCarriersReportAsync("monthly", "DE")).Single().ItemSymbol);
            Assert.Equal("/velnofen/api/Data/Get/StockReport?report=daily&location=PL", Url(0));
            Assert.Equal("/velnofen/api/Data/Get/UsedShippingCarriersReport?report=monthly&location=DE", Url(1));
        }

        [Fact]
        public async Task ErpConfirmationsAreRead()
        {
            var client = await SignedIn();
            _http.Json("{\"ordernumber\":\"ZAM-1\",\"items\":[{\"sku\":\"KUB\",\"quantity\":2,\"serialnumbers\":[{\"serial\":\"SN-1\"}]}],\"packages\":[{\"trackingNumber\":\"VN1\"}]}")
                .Json("{\"ordernumber\":\"RMA-1\",\"reasoncode\":\"DAMAGED\"}");
            var order = await client.GetNetSuiteOrderConfirmationAsync(1, "NS");
            var rma = await client.GetNetSuiteRmaConfirmationAsync(3);
            Assert.Equal("SN-1", order.Items.Single().SerialNumbers.Single().Serial);
            Assert.Equal("VN1", order.Packages.Single().TrackingNumber);
            Assert.Equal("DAMAGED", rma.ReasonCode);
            // The NetSuite paths carry no location parameter.
            Assert.Equal("/velnofen/api/Data/Get/NetSuite/Order/Confirmation?Espid=1&NetSuiteToken=NS", Url(0));
            Assert.Equal("/velnofen/api/Data/Get/NetSuite/RMA/Confirmation?EspOrderid=3", Url(1));
        }

        [Fact]
        public async Task AuditLogIsPosted()
        {
            var client = await SignedIn();
            _http.Json("");
            // The null property is dropped from the body, leaving only who.
            await client.PostAuditLogAsync(new { who = "jan", what = (string)null });
            Assert.Equal(HttpMethod.Post, _http.Last.Method);
            Assert.Equal("{\"who\":\"jan\"}", _http.Last.Body);
        }

        [Fact]
        public async Task OrdersAreCreatedSentUpdatedReadAndDeleted()
        {
            var client = await SignedIn();
            // Eight replies for the eight order calls below, in order.
            _http.Json("[{\"id\":4,\"orderNb\":\"ZAM-2\",\"espOrderLines\":[{\"id\":9,\"orderId\":4}]}]").Json("[{\"id\":4,\"fStatus\":\"Sent\"}]")
                .Json("[{\"id\":4,\"remarks\":\"pilne\"}]").Json("[{\"id\":4,\"status\":\"3\"}]").Json("[{\"id\":4,\"orderNb\":\"ZAM-2\"}]")
                .Json("[{\"id\":2},{\"id\":4}]").Json("[{\"id\":1}]").Json("");
            var order = new VelnofenOrder { OrderNb = "ZAM-2", EspOrderLines = new List<VelnofenOrderLine> { new VelnofenOrderLine { Item = "KUB", Qty = 1.5 } } };

            Assert.Equal(9, (await client.CreateOrderAsync(new List<VelnofenOrder> { order }, sendToWms: true)).Single().EspOrderLines.Single().Id);
            Assert.Equal("Sent", (await client.SendOrderAsync(new List<VelnofenOrder> { new VelnofenOrder { Id = 4 } })).Single().FStatus);
            Assert.Equal("pilne", (await client.UpdateOrderAsync(new VelnofenOrder { Id = 4, Remarks = "pilne" })).Single().Remarks);
            // "dev 1" goes into the path and is escaped to dev%201; the body keeps camelCase
            // names.
            Assert.Equal("3", (await client.UpdateOrderExAsync("dev 1", new VelnofenWebhookStatus { DocumentId = 777, DocumentStatusId = 3 })).Single().Status);
            Assert.Equal("ZAM-2", (await client.GetOrderAsync(4)).Single().OrderNb);
            // Dates of unspecified kind are written without a Z. With null as the first argument a
            // body is still posted, asserted as {"id":0}.
            Assert.Equal(2, (await client.GetOrdersAsync(null, new DateTime(2026, 12, 5), new DateTime(2026, 12, 31), getEspOrderLines: false)).Count);
            Assert.Single(await client.GetOrdersSqlAsync(new VelnofenOrder { ReceiverName = "Jan" }));
            await client.DeleteOrderAsync(4);

            Assert.Equal("/velnofen/api/Orders/Create/Order?sendToWMS=true&location=PL", Url(0));
            Assert.Equal(1.5, (double)Sent(0)[0]["espOrderLines"][0]["qty"]);
            Assert.Equal("/velnofen/api/Orders/Send/Order?location=PL", Url(1));
            Assert.Equal(HttpMethod.Put, _http.Calls[2].Method);
            Assert.Equal("/velnofen/api/Orders/Update/Order/ex/dev%201", Url(3));
            Assert.Equal("{\"documentId\":777,\"documentStatusId\":3}", _http.Calls[3].Body);
            Assert.Equal("/velnofen/api/Orders/Get/Order/4", Url(4));
            Assert.Equal("/velnofen/api/Orders/Get/Orders?datefrom=2026-12-05T00%3A00%3A00.0000000&dateto=2026-12-31T00%3A00%3A00.0000000&selectFeniksErrors=false&GetEspOrderLines=false", Url(5));
            Assert.Equal("{\"id\":0}", _http.Calls[5].Body);
            // The SQL query body uses the lowercase key receivername.
            Assert.Equal("Jan", (string)Sent(6)["receivername"]);
            Assert.Equal(HttpMethod.Delete, _http.Last.Method);
            Assert.Equal("/velnofen/api/Orders/Delete/Order/4", Url(7));
        }

        [Fact]
        public async Task OrderDocumentsAreCreatedAndRead()
        {
            var client = await SignedIn();
            _http.Json("{\"id\":1,\"externalId\":4}").Json("[{\"fileName\":\"fv.pdf\",\"externalId\":4}]").Json("[{\"fileName\":\"fv.pdf\"}]");
            // createFile false goes into the query as lowercase createfile=false, and no location
            // is added.
            var result = await client.CreateOrderDocumentsAsync(new List<VelnofenOrderDocument> { new VelnofenOrderDocument { FileName = "fv.pdf", PdfInBase64String = "JVBERg==", ExternalId = 4 } }, createFile: false);
            Assert.Equal((1, 4), (result.Id, result.ExternalId));
            Assert.Equal(4, (await client.GetOrderDocumentsByOrderIdAsync(4)).Single().ExternalId);
            Assert.Equal("fv.pdf", (await client.GetOrderDocumentsByDocIdAsync(1)).Single().FileName);
            Assert.Equal("/velnofen/api/Orders/Create/OrderDocuments?createfile=false", Url(0));
            Assert.Equal("JVBERg==", (string)Sent(0)[0]["pdfInBase64String"]);
            Assert.Equal("/velnofen/api/Orders/Get/OrderDocumentsByOrderId/4", Url(1));
            Assert.Equal("/velnofen/api/Orders/Get/OrderDocumentsByDocID/1", Url(2));
        }

        [Fact]
        public async Task ShipmentsAreCreatedLabelledTrackedAndUpdated()
        {
            var client = await SignedIn();
            // Seven replies for the seven shipment calls below.
            _http.Json("[{\"id\":2,\"sNo\":\"VN2\",\"shipmentState\":1}]").Json("[{\"id\":3,\"type\":\"RETURN\"}]")
                .Json("{\"document\":\"JVBERg==\",\"name\":\"label.pdf\"}").Json("{\"id\":2,\"trackingNumber\":\"VN2\"}").Json("{\"id\":3,\"description\":\"Created\"}")
                .Json("[{\"id\":\"2\",\"sNo\":\"VN2\"}]").Json("[{\"id\":2,\"shipmentState\":4}]");

            var created = await client.CreateShipmentAsync(new VelnofenShipmentRequest { Receiver = new VelnofenReceiver { Name = "Ewa" }, Shipment = new VelnofenShipmentInfo { OrderNumber = "ZAM-2" } });
            Assert.Equal("VN2", created.Single().SNo);
            Assert.Equal("RETURN", (await client.CreateReturnOrderShipmentAsync(new VelnofenOrder { Id = 1 })).Single().Type);
            // The label document arrives as a base64 string in JSON and comes back as bytes; the
            // test checks their ASCII text.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await client.GetShipmentLabelAsync(2)).Document));
            Assert.Equal("VN2", (await client.GetShipmentStatusAsync(2)).TrackingNumber);
            // The space in the order number is escaped as %20 in the Order_number query value.
            Assert.Equal("Created", (await client.GetLatestShipmentStatusByOrderNumberAsync("ZAM 2")).Description);
            Assert.Equal("VN2", (await client.GetShipmentsSqlAsync(new VelnofenShipmentQueryResult { ONo = "ZAM-2" })).Single().SNo);
            // ShipmentState is sent as the string "4", and the reply's number 4 is read back as an
            // integer.
            Assert.Equal(4, (await client.UpdateShipmentAsync(new VelnofenShipmentUpdate { Id = 2, ShipmentState = "4" })).Single().ShipmentState);

            Assert.Equal("/velnofen/api/Shipments/Create", Url(0));
            // The nested shipment object is sent with the snake_case key order_number.
            Assert.Equal("ZAM-2", (string)Sent(0)["shipment"]["order_number"]);
            Assert.Equal("/velnofen/api/Shipments/Create/Return/Order", Url(1));
            Assert.Equal("/velnofen/api/Shipments/GetLabelAsync/2", Url(2));
            Assert.Equal("/velnofen/api/Shipments/Get/Shipment/Status/2", Url(3));
            Assert.Equal("/velnofen/api/Shipments/Get/Shipment/Status?Order_number=ZAM%202", Url(4));
            // GetDocJson=false is added to the query.
            Assert.Equal("/velnofen/api/Shipments/Get/Shipments/Sql?GetDocJson=false", Url(5));
            Assert.Equal("/velnofen/api/Shipments/Update", Url(6));
        }

        [Fact]
        public async Task ShipmentMonitoringReportComesBackAsText()
        {
            var client = await SignedIn();
            // The reply is a JSON string literal that holds escaped JSON; the client returns the
            // inner text (see the next assert).
            _http.Json("\"{\\\"shipments\\\":3}\"");
            var report = await client.SendShipmentMonitoringReportAsync(new VelnofenShipmentMonitoringReportQuery { CompanyNameKeys = "SKLEP", OnlyLateShipments = true });
            Assert.Equal("{\"shipments\":3}", report);
            Assert.Equal("/velnofen/api/Shipments/Sent/ShipmentMonitoringReport", Url(0));
            // The body key is asserted exactly as the client spells it.
            Assert.True((bool)Sent(0)["onlylateShipemnts"]);
        }

        [Fact]
        public async Task TokenNearItsExpiryIsRefreshedAndARefusedRefreshSignsInAgain()
        {
            // Trace: call 0 signs in for A1, valid 30 s; call 1 reads. The second read finds A1
            // near expiry, so call 2 refreshes with R1 and gets A2, and call 3 reads with A2. The
            // third read refreshes with R2 at call 4, gets 401, signs in again at call 5 for A3,
            // and reads at call 6.
            _http.Json(Token("A1", TimeSpan.FromSeconds(30), "R1")).Json("[]")
                .Json(Token("A2", TimeSpan.FromSeconds(30), "R2")).Json("[]")
                .Reply(HttpStatusCode.Unauthorized, "{\"title\":\"Unauthorized\"}", "application/problem+json").Json(Token("A3", TimeSpan.FromHours(1))).Json("[]");
            var client = Client();
            await client.GetAssortmentsAsync();
            await client.GetAssortmentsAsync();
            await client.GetAssortmentsAsync();

            Assert.Equal("/velnofen/api/Token/Refresh?refreshtoken=R1", Url(2));
            Assert.Equal("Bearer A2", _http.Calls[3].Header("Authorization"));
            Assert.Equal("/velnofen/api/Token/Refresh?refreshtoken=R2", Url(4));
            Assert.Equal("/velnofen/api/Token/Authenticate", Url(5));
            Assert.Equal("Bearer A3", _http.Last.Header("Authorization"));
        }

        [Fact]
        public async Task SignInWithoutAccessTokenThrows()
        {
            // The sign-in reply has a refresh token but no access token.
            _http.Json("{\"refreshToken\":\"R1\"}");
            var ex = await Assert.ThrowsAsync<VelnofenApiException>(() => Client().GetAssortmentsAsync());
            // No HTTP status, since the sign-in itself answered 200.
            Assert.Null(ex.StatusCode);
            // The read is never sent after a failed sign-in.
            Assert.Single(_http.Calls);
        }

        [Fact]
        public async Task ErrorAnswerCarriesTheProblemAndTheRawBody()
        {
            var client = await SignedIn();
            const string detail = "{\"title\":\"Not Found\",\"status\":404,\"detail\":\"Order 9 not found.\"}";
            // Three failures: a 404 problem+json, a 400 under the default application/json, and a
            // 502 whose "<html>" body also goes out as application/json.
            _http.Reply(HttpStatusCode.NotFound, detail, "application/problem+json").Reply(HttpStatusCode.BadRequest, "{\"title\":\"Bad\"}").Reply(HttpStatusCode.BadGateway, "<html>");

            var notFound = await Assert.ThrowsAsync<VelnofenApiException>(() => client.GetOrderAsync(9));
            var bad = await Assert.ThrowsAsync<VelnofenApiException>(() => client.GetOrderAsync(9));
            var gateway = await Assert.ThrowsAsync<VelnofenApiException>(() => client.GetOrderAsync(9));

            // The message names the method and the path without the base segment, then the status
            // and the problem's detail.
            Assert.Equal("Velnofen GET api/Orders/Get/Order/9 -> HTTP 404: Order 9 not found.", notFound.Message);
            Assert.Equal((404, detail), (notFound.StatusCode.Value, notFound.RawBody));
            // With no detail, the problem's title ends the message.
            Assert.EndsWith("HTTP 400: Bad", bad.Message);
            Assert.Equal("Bad", bad.Problem.Title);
            // An HTML body gives no Problem, but RawBody still keeps the text.
            Assert.Null(gateway.Problem);
            Assert.Equal("<html>", gateway.RawBody);
            // Failed calls are logged with level 4.
            Assert.Contains(_log, l => l.StartsWith("4 Velnofen GET"));
        }

        [Fact]
        public async Task TransportFailureIsWrappedWithTheOriginal()
        {
            var client = await SignedIn();
            var lost = new HttpRequestException("connection refused");
            // The handler records the call and then throws the same exception instance.
            _http.Reply(_ => throw lost);
            var ex = await Assert.ThrowsAsync<VelnofenApiException>(() => client.GetAssortmentsAsync());
            Assert.Same(lost, ex.InnerException);
            // No status, because no HTTP answer arrived.
            Assert.Null(ex.StatusCode);
        }

        [Fact]
        public async Task QueryLeavesNullsOutAndSendsLowercaseBooleans()
        {
            var client = await SignedIn();
            _http.Json("[]");
            // An explicit null location and the unset symbols are left out, while
            // includeEmptyStock still goes out as false.
            await client.GetAssortmentsCurrentStockAsync(location: null);
            Assert.Equal("/velnofen/api/Data/Get/AssortmentsCurrentStock?_includeEmptyStock=false", Url(0));
        }
    }
}

/*
 * Tests the shared transport behaviour through BaselinkerClient: retries on 429 and 5xx, transport
 * failures, the rate limiter, attempt logging with masking, and WaitResult. The Delay hook records
 * each wait instead of sleeping, so pause lengths are asserted exactly. RecordingHandler replies
 * are queued per test and consumed in request order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using IntegrationClients.Baselinker;
using IntegrationClients.Http;
using Newtonsoft.Json.Linq;

namespace IntegrationClients.Tests
{
    /// <summary>The shared transport (H1 to H3), through BaselinkerClient, the plainest client on ApiClientBase.</summary>
    public class HttpTransportTests
    {
        private const string Token = "1234567-7654321-ABCDEFGHIJKLMNOPQRSTUV";
        /// <summary>
        /// Minimal success envelope that getOrders parses as an empty list.
        /// </summary>
        private const string Ok = "{\"status\":\"SUCCESS\",\"orders\":[]}";
        private readonly RecordingHandler _http = new RecordingHandler();
        private readonly List<TimeSpan> _waits = new List<TimeSpan>();

        /// <summary>
        /// The edit hook runs after the defaults, so a test can replace Delay, limits or logging
        /// for that client only.
        /// </summary>
        private BaselinkerClient Client(Action<BaselinkerClientOptions> edit = null)
        {
            var options = new BaselinkerClientOptions { RequestsPerMinute = 0, Endpoint = "http://bl.test/connector.php" };
            options.Delay = (t, ct) => { _waits.Add(t); return Task.CompletedTask; };
            edit?.Invoke(options);
            return new BaselinkerClient(Token, options, _http);
        }

        /// <summary>
        /// Its return type lets a throwing lambda stand where a reply factory is expected.
        /// </summary>
        private static HttpResponseMessage Throw(Exception ex) => throw ex;

        [Fact]
        public async Task TooManyRequestsIsRetriedAfterItsRetryAfter()
        {
            // The 429 carries Retry-After of 7 seconds, which is used as the exact pause before
            // the single retry.
            _http.Reply(HttpStatusCode.TooManyRequests, "", edit: r => r.Headers.RetryAfter = new System.Net.Http.Headers.RetryConditionHeaderValue(TimeSpan.FromSeconds(7)))
                .Json(Ok);
            await Client().GetOrdersAsync(null);
            Assert.Equal(2, _http.Calls.Count);
            Assert.Equal(new[] { TimeSpan.FromSeconds(7) }, _waits);
        }

        [Fact]
        public async Task ServerErrorIsRetriedButNotForCreatingMethods()
        {
            // The first 502 on getOrders is retried after 1 second. The third reply, a 502 for
            // addInvoice, is not retried and surfaces as an exception with status 502.
            _http.Reply(HttpStatusCode.BadGateway, "").Json(Ok).Reply(HttpStatusCode.BadGateway, "brak");
            var client = Client();
            await client.GetOrdersAsync(null);
            Assert.Equal(new[] { TimeSpan.FromSeconds(1) }, _waits);

            var ex = await Assert.ThrowsAsync<BaselinkerApiException>(() => client.AddInvoiceAsync(5));
            Assert.Equal(502, ex.HttpStatus);
            Assert.Equal(3, _http.Calls.Count);
        }

        [Fact]
        public async Task WhenRetriesRunOutTheLastResponseIsReported()
        {
            _http.Reply(HttpStatusCode.ServiceUnavailable, "pierwsza").Reply(HttpStatusCode.ServiceUnavailable, "druga")
                .Reply(HttpStatusCode.InternalServerError, "ostatnia");
            // MaxRetries 2 gives three attempts with pauses of 1 and 2 seconds; the exception
            // reports the last status and body.
            var ex = await Assert.ThrowsAsync<BaselinkerApiException>(() => Client(o => o.MaxRetries = 2).GetOrdersAsync(null));
            Assert.Equal(500, ex.HttpStatus);
            Assert.Equal("ostatnia", ex.Body);
            Assert.Equal(new[] { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2) }, _waits);
        }

        [Fact]
        public async Task TimeoutsAndConnectionErrorsEndInTransportException()
        {
            // A TaskCanceledException counts as a timeout. With MaxRetries 1 it is tried twice,
            // then wrapped in ApiTransportException.
            _http.Reply(_ => Throw(new TaskCanceledException())).Reply(_ => Throw(new TaskCanceledException()))
                .Reply(_ => Throw(new HttpRequestException("connection refused")));
            var client = Client(o => o.MaxRetries = 1);
            var timeout = await Assert.ThrowsAsync<ApiTransportException>(() => client.GetOrdersAsync(null));
            Assert.Contains("czas oczekiwania", timeout.Message);
            Assert.Equal(2, _http.Calls.Count);

            // addInvoice is never retried, so the lost connection ends it at once.
            var lost = await Assert.ThrowsAsync<ApiTransportException>(() => client.AddInvoiceAsync(1));
            // The original HttpRequestException stays reachable as the inner exception.
            Assert.IsType<HttpRequestException>(lost.InnerException);
            Assert.Equal(3, _http.Calls.Count);
        }

        [Fact]
        public async Task RateLimiterMakesTheCallPastTheBurstWait()
        {
            // Fixed start time for the fake clock read by UtcNow.
            var now = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var client = Client(o =>
            {
                o.RequestsPerMinute = 60;
                o.Burst = 2;
                o.UtcNow = () => now;
                // Advancing the clock by each requested delay lets the limiter see the pause as
                // elapsed time.
                o.Delay = (t, ct) => { _waits.Add(t); now += t; return Task.CompletedTask; };
            });
            for (int i = 0; i < 3; i++) _http.Json(Ok);
            for (int i = 0; i < 3; i++) await client.GetOrdersAsync(null);
            // With Burst 2 at 60 per minute, the first two calls go at once and the third waits
            // one second.
            Assert.Equal(new[] { TimeSpan.FromSeconds(1) }, _waits);
        }

        private sealed class ListSink : ILogSink
        {
            public readonly List<ApiLogEntry> Entries = new List<ApiLogEntry>();
            public bool Fail;
            /// <summary>
            /// Records the entry before throwing, so a failing sink still shows what it received.
            /// </summary>
            public void Log(ApiLogEntry entry) { Entries.Add(entry); if (Fail) throw new InvalidOperationException(); }
        }

        [Fact]
        public async Task EachAttemptIsLoggedWithSecretsMaskedAndLongBodiesTruncated()
        {
            var sink = new ListSink();
            // The first body holds a bearer value and the token; the second holds a token field
            // and a 300-character note.
            _http.Reply(HttpStatusCode.InternalServerError, "Authorization: Bearer abc.def-123 " + Token)
                .Json("{\"status\":\"SUCCESS\",\"token\":\"tajny\",\"note\":\"" + new string('x', 300) + "\"}");
            // LogBodyMaxChars 200 makes the second logged body too long, so it is cut and given a
            // suffix.
            await Client(o => { o.LogSink = sink; o.LogBodyMaxChars = 200; }).CallAsync("getOrders");

            // One entry per HTTP attempt, numbered from 1, including the failed 500 attempt.
            Assert.Equal(new[] { 1, 2 }, sink.Entries.Select(e => e.Attempt));
            Assert.Equal(new int?[] { 500, 200 }, sink.Entries.Select(e => e.StatusCode));
            Assert.Equal("Authorization: Bearer *** ***", sink.Entries[0].Response);
            Assert.StartsWith("{\"status\":\"SUCCESS\",\"token\":\"***\"", sink.Entries[1].Response);
            Assert.EndsWith("znakow)", sink.Entries[1].Response);
            Assert.Equal("getOrders", sink.Entries[1].Operation);
        }

        [Fact]
        public async Task ThrowingSinkLeavesTheResultUnchanged()
        {
            _http.Json("{\"status\":\"SUCCESS\",\"orders\":[{\"order_id\":9}]}");
            // A sink that throws must not change the returned orders.
            var orders = await Client(o => o.LogSink = new ListSink { Fail = true }).GetOrdersAsync(null);
            Assert.Equal(9, orders.Single().OrderId);
        }

        [Fact]
        public void WaitResultReturnsTheResultAndRethrowsTheOriginalException()
        {
            _http.Json("{\"status\":\"SUCCESS\",\"x\":1}").Json("{\"status\":\"ERROR\",\"error_code\":\"ERROR_X\"}");
            var client = Client();
            Assert.Equal(1, (int)client.CallAsync("getX").WaitResult()["x"]);
            // WaitResult rethrows the BaselinkerApiException itself, not an AggregateException,
            // since Assert.Throws checks the exact type.
            var ex = Assert.Throws<BaselinkerApiException>(() => client.CallAsync("getX").WaitResult());
            Assert.Equal("ERROR_X", ex.ErrorCode);
        }

        [Fact]
        public async Task EmptyArrayInADictionaryFieldReadsAsEmptyDictionary()
        {
            // The API may send an empty array where a dictionary is expected; it must read as an
            // empty dictionary.
            _http.Json("{\"status\":\"SUCCESS\",\"products\":{\"5\":{\"product_id\":5,\"variants\":[]}}}");
            var stock = await Client().GetInventoryProductsStockAsync("1");
            Assert.Empty(stock[5].Variants);
        }
    }
}

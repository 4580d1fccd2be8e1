/*
 * Stands in for the network under the client being tested: each request is first recorded into
 * Calls and then answered by the next reply taken from a first-in, first-out queue. Tests queue
 * replies in the order the requests will be made and afterwards inspect Calls by index. The
 * request is recorded before the queue is checked, so an unexpected request is both recorded and
 * thrown. Every Reply overload and Json build on the overload that takes a function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IntegrationClients.Tests
{
    /// <summary>
    /// The one handler of the tests: answers each request with the next queued reply and keeps
    /// what was sent (method, address, headers and body text).
    /// </summary>
    public sealed class RecordingHandler : HttpMessageHandler
    {
        /// <summary>
        /// Snapshot of one request. Content headers such as Content-Type are not in Headers, so the
        /// media type is kept apart in ContentType.
        /// </summary>
        public sealed class Call
        {
            public HttpMethod Method;
            public Uri Uri;
            public Dictionary<string, string> Headers;
            public string ContentType;
            public string Body;
            /// <summary>
            /// Returns null when the header was not sent, which lets tests assert that a header is
            /// absent.
            /// </summary>
            public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;
        }

        /// <summary>
        /// Each function is called with the real request, so it can inspect it or throw; a throw
        /// leaves SendAsync after the call was already recorded.
        /// </summary>
        private readonly Queue<Func<HttpRequestMessage, HttpResponseMessage>> _replies = new Queue<Func<HttpRequestMessage, HttpResponseMessage>>();
        public List<Call> Calls { get; } = new List<Call>();
        /// <summary>
        /// Throws when no call has been recorded yet.
        /// </summary>
        public Call Last => Calls[Calls.Count - 1];

        /// <summary>Queues a reply built per request; it may throw to act as a timeout or a lost connection.</summary>
        public RecordingHandler Reply(Func<HttpRequestMessage, HttpResponseMessage> reply) { _replies.Enqueue(reply); return this; }

        public RecordingHandler Reply(HttpStatusCode status, string body, string mediaType = "application/json",
            Action<HttpResponseMessage> edit = null) => Reply(_ =>
        {
            // A null body becomes empty content; edit runs after the content is set, so it can
            // still change headers or status.
            var r = new HttpResponseMessage(status) { Content = new StringContent(body ?? "", Encoding.UTF8, mediaType) };
            edit?.Invoke(r);
            return r;
        });

        public RecordingHandler Json(string body) => Reply(HttpStatusCode.OK, body);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Multi-valued headers are joined with commas, and OrdinalIgnoreCase lets Header match
            // a name in any casing.
            var headers = request.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value), StringComparer.OrdinalIgnoreCase);
            Calls.Add(new Call
            {
                Method = request.Method,
                Uri = request.RequestUri,
                Headers = headers,
                ContentType = request.Content?.Headers.ContentType?.MediaType,
                Body = request.Content == null ? null : await request.Content.ReadAsStringAsync(ct),
            });
            // Fails loudly instead of returning a default, so a test that queued too few replies
            // breaks at the first extra request.
            if (_replies.Count == 0) throw new InvalidOperationException("Unexpected request " + request.Method + " " + request.RequestUri);
            return _replies.Dequeue()(request);
        }
    }
}

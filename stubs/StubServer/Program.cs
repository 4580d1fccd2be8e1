// Stand-ins of the three remote APIs (Apilo, Baselinker, Velnofen WMS) for tries and examples,
// not the real services. State lives in memory, loaded from seed.json or the --seed file.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StubServer;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var seed = (JObject)Stub.Parse(File.ReadAllText(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));

ApiloStub.Map(app, (JObject)seed["apilo"]);
BaselinkerStub.Map(app, (JObject)seed["baselinker"]);
VelnofenStub.Map(app, (JObject)seed["velnofen"]);
app.Run();

namespace StubServer
{
    /// <summary>What the three stand-ins share: JSON in and out with Newtonsoft.Json, random tokens.</summary>
    internal static class Stub
    {
        /// <summary>Dates stay text, as the APIs send them.</summary>
        public static JToken Parse(string text) => string.IsNullOrWhiteSpace(text) ? null
            : JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        public static async Task<byte[]> ReadBytes(HttpRequest request)
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            return buffer.ToArray();
        }

        public static Task Write(HttpContext ctx, JToken body, int status = 200, string type = "application/json")
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            return ctx.Response.WriteAsync(body?.ToString(Formatting.None) ?? "");
        }

        public static string NewToken() => Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray())
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>Next free id: one above the highest value of the field in the list.</summary>
        public static int NextId(IEnumerable<JToken> items, string field = "id") => items.Select(i => (int?)i[field] ?? 0).DefaultIfEmpty(0).Max() + 1;

        public static DateTimeOffset? Date(string value) =>
            DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d : null;
    }
}

// A stand-in of the Apilo REST API for tries and examples, not the real service: the seed's
// account, dictionaries, orders and warehouse in memory, changed by the calls.
using System.Text;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    internal static class ApiloStub
    {
        public static void Map(WebApplication app, JObject seed)
        {
            // Issued tokens live only in this process, so after a restart every token a client has
            // stored gets a 401 and the code grant has to be used again, whereas the real service
            // keeps the tokens it issued until they expire.
            var access = new Dictionary<string, DateTimeOffset>();
            var refresh = new HashSet<string>();
            var media = new Dictionary<string, byte[]>();
            var orders = (JArray)seed["orders"];
            var gate = new object();

            app.Map("/apilo/rest/{**path}", async ctx =>
            {
                var raw = await Stub.ReadBytes(ctx.Request);
                var path = ((string)ctx.GetRouteValue("path") ?? "").Trim('/').Split('/');
                var method = ctx.Request.Method;
                int status = 200;
                byte[] file = null;
                JToken answer;
                lock (gate)
                {
                    answer = Handle();
                }
                if (file != null) { ctx.Response.ContentType = "application/pdf"; await ctx.Response.Body.WriteAsync(file); }
                else await Stub.Write(ctx, answer, status);

                JToken Fail(int code, string message) { status = code; return new JObject { ["message"] = message }; }

                JToken Handle()
                {
                    var now = DateTimeOffset.UtcNow;
                    if (string.Join("/", path) == "auth/token" && method == "POST")
                    {
                        var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(seed["clientId"] + ":" + seed["clientSecret"]));
                        if (ctx.Request.Headers.Authorization != basic) return Fail(401, "Invalid client credentials.");
                        var request = Stub.Parse(Encoding.UTF8.GetString(raw));
                        var grant = (string)request?["grantType"];
                        var token = (string)request?["token"];
                        bool valid = grant == "authorization_code" ? token == (string)seed["authorizationCode"]
                            : grant == "refresh_token" && token != null && refresh.Remove(token);
                        if (!valid) return Fail(401, "Invalid or used " + grant + ".");
                        string accessToken = Stub.NewToken(), refreshToken = Stub.NewToken();
                        access[accessToken] = now.AddDays(21);
                        // Only the refresh token itself is kept, not its sixty-day expiry, so this
                        // stub takes a refresh token of any age until its one use, while the real
                        // API refuses one past the refreshTokenExpireAt it reported.
                        refresh.Add(refreshToken);
                        return new JObject
                        {
                            ["accessToken"] = accessToken,
                            ["accessTokenExpireAt"] = Iso(now.AddDays(21)),
                            ["refreshToken"] = refreshToken,
                            ["refreshTokenExpireAt"] = Iso(now.AddDays(60)),
                        };
                    }

                    var bearer = ((string)ctx.Request.Headers.Authorization ?? "").Replace("Bearer ", "");
                    if (path[0] != "api" || !access.TryGetValue(bearer, out var expires) || expires <= now)
                        return Fail(401, "Missing or expired access token.");
                    var q = ctx.Request.Query;
                    int offset = int.TryParse(q["offset"], out var o) ? o : 0, limit = int.TryParse(q["limit"], out var l) ? l : 512;
                    var route = method + " " + string.Join("/", path.Skip(1).Select((s, i) => i == 1 && path[1] == "orders" ? "{id}" : s));

                    if (route == "GET whoami") return new JObject { ["content"] = seed["account"] };
                    if (path.Length == 4 && path[3] == "map" && method == "GET")
                        return seed["maps"][path[2]] ?? Fail(404, "Unknown dictionary.");
                    if (route == "GET orders")
                    {
                        IEnumerable<JToken> list = orders;
                        if (!string.IsNullOrEmpty(q["orderStatus"])) list = list.Where(x => (string)x["status"] == q["orderStatus"]);
                        foreach (var (param, field) in new[] { ("updatedAfter", "updatedAt"), ("createdAfter", "createdAt"), ("orderedAfter", "orderedAt") })
                            if (Stub.Date(q[param]) is DateTimeOffset after) list = list.Where(x => Stub.Date((string)x[field]) > after);
                        string sort = q["sort"];
                        if (!string.IsNullOrEmpty(sort))
                        {
                            bool desc = sort.EndsWith("Desc");
                            string field = sort.Substring(0, sort.Length - (desc ? 4 : 3));
                            Func<JToken, string> key = x => Stub.Date((string)x[field])?.UtcTicks.ToString("D20") ?? (long.TryParse((string)x[field], out var n) ? n.ToString("D20") : (string)x[field]);
                            list = desc ? list.OrderByDescending(key, StringComparer.Ordinal) : list.OrderBy(key, StringComparer.Ordinal);
                        }
                        var all = list.ToList();
                        return new JObject { ["orders"] = new JArray(all.Skip(offset).Take(limit)), ["totalCount"] = all.Count };
                    }
                    if (route.StartsWith("GET warehouse/product"))
                    {
                        var all = seed["products"].Where(x => (string.IsNullOrEmpty(q["sku"]) || (string)x["sku"] == q["sku"])
                                                          && (string.IsNullOrEmpty(q["ean"]) || (string)x["ean"] == q["ean"])).ToList();
                        return new JObject { ["products"] = new JArray(all.Skip(offset).Take(limit)), ["totalCount"] = all.Count };
                    }
                    if (route.StartsWith("GET warehouse/price")) return new JObject { ["list"] = seed["prices"] };
                    if (route == "POST media")
                    {
                        var uuid = Guid.NewGuid().ToString();
                        media[uuid] = raw;
                        return new JObject { ["uuid"] = uuid };
                    }
                    if (path.Length < 3 || path[1] != "orders") return Fail(404, "Unknown endpoint.");

                    var order = orders.FirstOrDefault(x => (string)x["id"] == path[2]);
                    if (order == null) return Fail(404, "Order " + path[2] + " not found.");
                    var body = method == "GET" ? null : Stub.Parse(Encoding.UTF8.GetString(raw));
                    JArray Child(string name) => (JArray)(order[name] ??= new JArray());
                    switch (route)
                    {
                        case "GET orders/{id}":
                            return order;
                        case "PUT orders/{id}/status":
                            if ((int?)order["status"] == (int?)body["status"]) return new JObject { ["updates"] = 0 };
                            order["status"] = body["status"];
                            order["updatedAt"] = Iso(now);
                            return new JObject { ["updates"] = 1 };
                        case "POST orders/{id}/note":
                            var note = new JObject { ["type"] = body["type"], ["comment"] = body["comment"], ["createdAt"] = Iso(now) };
                            Child("orderNotes").Add(note);
                            return note;
                        case "GET orders/{id}/shipment":
                            return new JObject { ["list"] = new JArray(Child("shipments").Skip(offset).Take(limit)), ["totalCount"] = Child("shipments").Count };
                        case "POST orders/{id}/shipment":
                            var shipment = (JObject)body.DeepClone();
                            shipment["id"] = Stub.NextId(orders.SelectMany(x => x["shipments"] ?? new JArray()));
                            shipment["createdAt"] = Iso(now);
                            Child("shipments").Add(shipment);
                            return shipment;
                        case "POST orders/{id}/documents":
                            if (!seed["maps"]["documents"].Any(t => (string)t["id"] == (string)body["type"]))
                                return Fail(400, "Unknown document type " + body["type"] + ".");
                            if (!media.ContainsKey((string)body["media"] ?? "")) return Fail(400, "Unknown media " + body["media"] + ".");
                            var document = (JObject)body.DeepClone();
                            document["id"] = Stub.NextId(orders.SelectMany(x => x["documents"] ?? new JArray()));
                            document["createdAt"] = Iso(now);
                            Child("documents").Add(document);
                            return document;
                    }
                    if (method == "GET" && path.Length == 5 && path[3] == "media"
                        && Child("documents").Any(d => (string)d["media"] == path[4]) && media.TryGetValue(path[4], out file))
                        return null;
                    return Fail(404, "Unknown endpoint.");
                }
            });
        }

        private static string Iso(DateTimeOffset date) => date.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
    }
}

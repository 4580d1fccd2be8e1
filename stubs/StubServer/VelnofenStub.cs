// A stand-in of the Velnofen WMS API for tries and examples, not the real service: the seed's
// assortments, stock, documents, reports, orders and shipments in memory, changed by the calls.
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    internal static class VelnofenStub
    {
        private sealed class Problem : Exception
        {
            public Problem(int status, string title, string detail) : base(detail) { Status = status; Title = title; }
            public int Status { get; }
            public string Title { get; }
        }

        private static Problem NotFound(string what) => new Problem(404, "Not Found", what + " not found.");

        public static void Map(WebApplication app, JObject seed)
        {
            var access = new Dictionary<string, DateTime>();
            var refresh = new HashSet<string>();
            var gate = new object();

            app.Map("/velnofen/api/{**path}", async ctx =>
            {
                var path = ((string)ctx.GetRouteValue("path") ?? "").Trim('/');
                var body = Stub.Parse(Encoding.UTF8.GetString(await Stub.ReadBytes(ctx.Request)));
                JToken answer;
                try
                {
                    lock (gate)
                    {
                        answer = Handle(path, ctx.Request.Query, body);
                    }
                }
                catch (Problem p)
                {
                    await Stub.Write(ctx, new JObject { ["title"] = p.Title, ["status"] = p.Status, ["detail"] = p.Message }, p.Status, "application/problem+json");
                    return;
                }
                await Stub.Write(ctx, answer);

                JToken Handle(string path, IQueryCollection q, JToken body)
                {
                    var now = DateTime.UtcNow;
                    if (path == "Token/Authenticate" || path == "Token/Refresh")
                    {
                        bool valid = path == "Token/Refresh" ? refresh.Remove(q["refreshtoken"].ToString())
                            : (string)body?["userName"] == (string)seed["userName"] && (string)body?["password"] == (string)seed["password"];
                        if (!valid) throw new Problem(401, "Unauthorized", path == "Token/Refresh" ? "Invalid or used refresh token." : "Invalid user name or password.");
                        string accessToken = Stub.NewToken(), refreshToken = Stub.NewToken();
                        var expires = now.AddMinutes((double)seed["tokenLifetimeMinutes"]);
                        access[accessToken] = expires;
                        refresh.Add(refreshToken);
                        return new JObject { ["accessToken"] = accessToken, ["created"] = now, ["expires"] = expires, ["refreshToken"] = refreshToken };
                    }
                    var bearer = ctx.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
                    if (!access.TryGetValue(bearer, out var until) || until <= now) throw new Problem(401, "Unauthorized", "Missing or expired access token.");
                    return Route(seed, path, q, body, now);
                }
            });
        }

        private static JToken Route(JObject seed, string path, IQueryCollection q, JToken body, DateTime now)
        {
            var orders = (JArray)seed["orders"];
            var shipments = (JArray)seed["shipments"];
            var documents = (JArray)seed["documents"];
            var orderDocuments = (JArray)seed["orderDocuments"];
            var segments = path.Split('/');
            int Id() => int.TryParse(segments[^1], out var id) ? id : 0;
            string[] List(string name) => q[name].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            bool In(JToken value, string name) => List(name).Length == 0 || List(name).Contains((string)value);
            string Time(DateTime date) => date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            JToken Order(int id) => orders.FirstOrDefault(o => (int)o["id"] == id && o["removedDate"] == null) ?? throw NotFound("Order " + id);
            // The text of a shipment state comes from the seed's table; a state missing there keeps its number.
            string State(JToken state) => (string)seed["shipmentStates"]?[(string)state] ?? (string)state;
            JToken Shipment(int id) => shipments.FirstOrDefault(s => (int)s["id"] == id) ?? throw NotFound("Shipment " + id);
            // A filter field counts when it is set: not null, not empty and not a zero id.
            IEnumerable<JToken> Matching(IEnumerable<JToken> list, JToken filter) =>
                ((JObject)filter ?? new JObject()).Properties().Where(f => f.Value.Type != JTokenType.Null && (string)f.Value != "" && !(f.Name == "id" && (string)f.Value == "0")
                                                                          && f.Value.Type != JTokenType.Array)
                .Aggregate(list, (l, f) => l.Where(x => string.Equals((string)x[f.Name], (string)f.Value, StringComparison.OrdinalIgnoreCase)));
            JObject Without(JToken item, bool keep, params string[] fields)
            {
                var copy = (JObject)item.DeepClone();
                if (!keep) foreach (var f in fields) copy.Remove(f);
                return copy;
            }
            JObject Confirmation(JToken order, string token) => new JObject
            {
                ["ordernumber"] = order["orderNb"],
                ["items"] = new JArray((order["espOrderLines"] ?? new JArray()).Select(l => new JObject
                {
                    ["lineid"] = (string)l["extLineIdent"] ?? (string)l["id"], ["sku"] = l["item"], ["quantity"] = (int)(double)l["realizedQty"],
                    ["serialnumbers"] = new JArray(((string)l["serialNumbers"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .Select(s => new JObject { ["serial"] = s })),
                })),
                ["authToken"] = token,
            };
            JArray Created(JObject shipment)
            {
                shipment["id"] = Stub.NextId(shipments);
                shipment["creationTime"] = shipment["updateTime"] = Time(now);
                shipment["shipmentState"] = 1;
                shipment["shipStateString"] = State(shipment["shipmentState"]);
                shipment["sNo"] = "VN" + (100000000 + (int)shipment["id"]);
                shipment["trackingUrl"] = "https://tracking.invalid/" + shipment["sNo"];
                shipments.Add(shipment);
                return new JArray(shipment);
            }

            switch (segments[0] == "Data" ? path : path.StartsWith("Orders/Update/Order/ex/") ? "Orders/Update/Order/ex" : string.Join("/", segments.Where(s => !int.TryParse(s, out _))))
            {
                case "Data/Get/Assortments":
                    return new JArray(seed["assortments"].Where(a => In(a["assortmentTypeId"], "assortmentTypeIds")
                        && (List("warehouseIds").Length == 0 || a["warehouseIds"].Any(w => List("warehouseIds").Contains((string)w)))));
                case "Data/Post/CreateAssortments":
                    return new JArray(body.Select(item =>
                    {
                        if (seed["assortments"].Any(a => (string)a["symbol"] == (string)item["symbol"]))
                            return new JObject { ["feniksAssortmentId"] = 0, ["externalIdentifier"] = item["externalId"], ["state"] = 1, ["failureReason"] = "Symbol " + item["symbol"] + " already exists." };
                        var id = Stub.NextId(seed["assortments"]);
                        ((JArray)seed["assortments"]).Add(new JObject
                        {
                            ["id"] = id.ToString(), ["name"] = item["name"], ["symbol"] = item["symbol"], ["additionalSymbol"] = item["additionalSymbol"],
                            ["assortmentTypeId"] = item["assortmentTypeId"], ["barcodeCode"] = item["barcodes"]?.FirstOrDefault(), ["externalId"] = item["externalId"],
                            ["warehouseIds"] = new JArray(),
                        });
                        return new JObject { ["feniksAssortmentId"] = id, ["externalIdentifier"] = item["externalId"], ["state"] = 0 };
                    }));
                case "Data/Get/AssortmentSetItems":
                    var set = seed["assortments"].FirstOrDefault(a => (string)a["id"] == q["assortmentId"]) ?? throw NotFound("Assortment " + q["assortmentId"]);
                    return new JObject
                    {
                        ["resultState"] = 0, ["assortmentSetId"] = set["id"], ["assortmentSetSymbol"] = set["symbol"], ["assortmentSetExternalId"] = set["externalId"],
                        ["setItems"] = set["setItems"] ?? new JArray(),
                    };
                case "Data/Get/AssortmentsCurrentStock":
                    return new JArray(seed["stock"].Where(s => In(s["assortmentSymbol"], "assortmentSymbols") && In(s["warehouseId"], "warehouseIds")
                                                              && ((double)s["totalQuantity"] > 0 || q["_includeEmptyStock"] == "true")));
                case "Data/Get/Document":
                case "Data/Get/Documents":
                case "Data/Get/Documents/Statuses":
                    DateTime? from = DateTime.TryParse(q["dateFrom"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var f) ? f : null;
                    DateTime? to = DateTime.TryParse(q["dateTo"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var t) ? t : null;
                    var found = documents.Where(d => In(d["id"], "docids") && In(d["type"], "doctypeids") && In(d["status"], "statusids") && In(d["orderNumber"], "ordernumber")
                                                     && (from == null || (DateTime)d["createDate"] >= from) && (to == null || (DateTime)d["createDate"] <= to)).ToList();
                    return path.EndsWith("Document") ? found.FirstOrDefault() ?? throw NotFound("Document") : new JArray(found);
                case "Data/Post/Document/LK/ToRealization":
                    var document = documents.FirstOrDefault(d => (string)d["id"] == q["docid"]) ?? throw NotFound("Document " + q["docid"]);
                    document["realizationStatus"] = "ToRealization";
                    document["zoneCompletionWorkflow"] = body;
                    return null;
                case "Data/Get/StockReport":
                case "Data/Get/UsedShippingCarriersReport":
                    return seed["reports"][segments[2]]?[q["report"].ToString()] ?? throw NotFound("Report " + q["report"]);
                case "Data/Get/NetSuite/Order/Confirmation":
                    var sold = Order(int.TryParse(q["Espid"], out var espId) ? espId : 0);
                    var confirmation = Confirmation(sold, q["NetSuiteToken"]);
                    confirmation["shippingmethod"] = sold["courier"];
                    confirmation["packages"] = new JArray(shipments.Where(s => (string)s["oNo"] == (string)sold["orderNb"] && (string)s["type"] != "RETURN")
                        .Select(s => new JObject { ["weight"] = (string)s["weight"], ["trackingNumber"] = s["sNo"] }));
                    return confirmation;
                case "Data/Get/NetSuite/RMA/Confirmation":
                    var returned = Order(int.TryParse(q["EspOrderid"], out var espOrderId) ? espOrderId : 0);
                    var rma = Confirmation(returned, q["NetSuiteToken"]);
                    rma["reasoncode"] = returned["returnReasonCode"];
                    rma["location"] = returned["location"];
                    return rma;
                case "Data/Post/AuditLog":
                    ((JArray)seed["auditLog"]).Add(body);
                    return null;

                case "Orders/Create/Order":
                    foreach (var order in body)
                    {
                        order["id"] = Stub.NextId(orders);
                        order["status"] ??= "New";
                        if (q["sendToWMS"] == "true") order["fStatus"] = "Sent";
                        foreach (var line in order["espOrderLines"] ?? new JArray())
                        {
                            line["id"] = Stub.NextId(orders.SelectMany(o => o["espOrderLines"] ?? new JArray()).Concat(order["espOrderLines"]));
                            line["orderId"] = order["id"];
                        }
                        orders.Add(order);
                    }
                    return body;
                case "Orders/Send/Order":
                    return new JArray(body.Select(o => Order((int)o["id"])).ToList().Select(o => { o["fStatus"] = "Sent"; return o; }));
                case "Orders/Update/Order":
                    var updated = Order((int)body["id"]);
                    foreach (var field in ((JObject)body).Properties().Where(x => x.Value.Type != JTokenType.Null)) updated[field.Name] = field.Value;
                    updated["modifedBy"] ??= "api";
                    return new JArray(updated);
                case "Orders/Update/Order/ex":
                    var named = orders.FirstOrDefault(o => (string)o["docInfoID"] == (string)body["documentId"] && o["removedDate"] == null)
                                ?? throw NotFound("Order of document " + body["documentId"]);
                    foreach (var (status, field) in new[] { ("documentStatusId", "status"), ("warehouseDocumentStatusId", "cState"), ("realizationStatusId", "fStatus") })
                        if (body[status] != null && body[status].Type != JTokenType.Null) named[field] = (string)body[status];
                    named["modifedBy"] = segments[^1];
                    return new JArray(named);
                case "Orders/Get/Order":
                    return new JArray(Order(Id()));
                case "Orders/Get/Orders":
                case "Orders/Get/Orders/Sql":
                    var dateFrom = DateTime.TryParse(q["datefrom"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var df) ? df : DateTime.MinValue;
                    var dateTo = DateTime.TryParse(q["dateto"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dt) ? dt : DateTime.MaxValue;
                    return new JArray(Matching(orders.Where(o => o["removedDate"] == null), body)
                        .Where(o => !DateTime.TryParse((string)o["date"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) || (d >= dateFrom && d <= dateTo))
                        .Select(o => Without(o, q["GetEspOrderLines"] != "false", "espOrderLines")));
                case "Orders/Delete/Order":
                    var removed = Order(Id());
                    removed["removedDate"] = Time(now);
                    removed["removedBy"] = "api";
                    return null;
                case "Orders/Get/OrderDocumentsByOrderId":
                    Order(Id());
                    return new JArray(orderDocuments.Where(d => (int)d["externalId"] == Id()));
                case "Orders/Get/OrderDocumentsByDocID":
                    return new JArray(orderDocuments.FirstOrDefault(d => (int)d["id"] == Id()) ?? throw NotFound("Document " + Id()));
                case "Orders/Create/OrderDocuments":
                    foreach (var item in body)
                    {
                        item["id"] = Stub.NextId(orderDocuments);
                        orderDocuments.Add(item);
                    }
                    return new JObject { ["id"] = body.First?["id"], ["externalId"] = body.First?["externalId"] };

                case "Shipments/Create":
                    var request = (JObject)body;
                    return Created(new JObject
                    {
                        ["oNo"] = request["shipment"]?["order_number"], ["refId"] = request["shipment"]?["ref_number"], ["type"] = request["shipment"]?["service"],
                        ["rName"] = request["receiver"]?["name"], ["rCountry"] = request["receiver"]?["countryCode"], ["sPhone"] = request["receiver"]?["phone"],
                        ["companyNameKey"] = request["attributes"]?["customerkeyname"], ["packagesNumber"] = request["attributes"]?["parcels_qty"] ?? 1,
                        ["weight"] = request["shipment"]?["weight"], ["services"] = request["shipment"]?["cod"]?["coD_Value"] is JToken cod && (double)cod > 0 ? "COD" : "",
                        ["docJSON"] = request.ToString(Formatting.None), ["toSend"] = "1",
                    });
                case "Shipments/Create/Return/Order":
                    var source = Order((int)body["id"]);
                    return Created(new JObject
                    {
                        ["oNo"] = source["orderNb"], ["refId"] = source["reference"], ["type"] = "RETURN", ["rName"] = source["receivername"],
                        ["rCountry"] = source["countryCode"], ["sPhone"] = source["telephone"], ["companyNameKey"] = source["companyName"], ["packagesNumber"] = 1,
                        ["docJSON"] = source.ToString(Formatting.None), ["toSend"] = "1",
                    });
                case "Shipments/GetLabelAsync":
                    var labelled = Shipment(Id());
                    labelled["lastPrintDate"] = Time(now);
                    labelled["firstPrintDate"] ??= labelled["lastPrintDate"];
                    return new JObject
                    {
                        ["document"] = Encoding.UTF8.GetBytes("%PDF-1.4 placeholder label " + labelled["sNo"]), ["name"] = "label_" + labelled["sNo"] + ".pdf", ["rDate"] = Time(now),
                    };
                case "Shipments/Get/Shipment/Status":
                    var tracked = segments[^1] != "Status" ? Shipment(Id())
                        : shipments.Where(s => (string)s["oNo"] == q["Order_number"]).OrderBy(s => (int)s["id"]).LastOrDefault() ?? throw NotFound("Shipment of order " + q["Order_number"]);
                    return new JObject
                    {
                        ["id"] = tracked["id"], ["description"] = tracked["shipStateString"], ["errorMessage"] = tracked["exceptionsCount"] is JToken e && (int)e > 0 ? "Exceptions: " + e : null,
                        ["trackingNumber"] = tracked["sNo"], ["trackingUrl"] = tracked["trackingUrl"],
                    };
                case "Shipments/Get/Shipments/Sql":
                    return new JArray(Matching(shipments, body).Select(s => Without(s, q["GetDocJson"] == "true", "docJSON")));
                case "Shipments/Update":
                    var changed = Shipment((int)body["id"]);
                    foreach (var field in ((JObject)body).Properties().Where(x => x.Value.Type != JTokenType.Null)) changed[field.Name] = field.Value;
                    changed["shipStateString"] = State(changed["shipmentState"]);
                    changed["updateTime"] = Time(now);
                    return new JArray(changed);
                case "Shipments/Sent/ShipmentMonitoringReport":
                    var keys = ((string)body["copmanyNameKeys"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    var statuses = body["shipmentStatuses"]?.Select(s => (string)s).ToList() ?? new List<string>();
                    // Late: not delivered within three days of its creation.
                    bool Late(JToken s) => (s["delivered"] == null ? now : (DateTime)s["delivered"]) - (DateTime)s["creationTime"] > TimeSpan.FromDays(3);
                    var type = (string)body["shipmentType"];
                    var counted = shipments.Where(s => (keys.Length == 0 || keys.Contains((string)s["companyNameKey"])) && (string.IsNullOrEmpty(type) || (string)s["type"] == type)
                                                       && (DateTime)s["creationTime"] >= (DateTime)body["dateFrom"] && (DateTime)s["creationTime"] <= (DateTime)body["dateTo"]
                                                       && (statuses.Count == 0 || statuses.Contains((string)s["shipStateString"]))
                                                       && (!(bool)body["onlylateShipemnts"] || Late(s))).ToList();
                    return new JValue(new JObject
                    {
                        ["shipments"] = counted.Count, ["late"] = counted.Count(Late),
                        ["byStatus"] = new JObject(counted.GroupBy(s => (string)s["shipStateString"]).Select(g => new JProperty(g.Key, g.Count()))),
                        ["recipients"] = new JArray(body["emailadresses"]?.Select(e => e["emailadress"]) ?? Enumerable.Empty<JToken>()),
                    }.ToString(Formatting.None));
            }
            throw NotFound("Endpoint " + path);
        }
    }
}

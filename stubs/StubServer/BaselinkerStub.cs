// A stand-in of the Baselinker connector (connector.php) for tries and examples, not the real
// service: the seed's catalogue, orders, journal, couriers and invoices in memory, changed by the
// calls. Only the methods that BaselinkerClient calls are served.
using System.Text;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    internal static class BaselinkerStub
    {
        private sealed class ApiError : Exception
        {
            public ApiError(string code, string message) : base(message) { Code = code; }
            public string Code { get; }
        }

        public static void Map(WebApplication app, JObject seed)
        {
            var gate = new object();
            var methods = Methods(seed);
            app.MapPost("/baselinker/connector.php", async ctx =>
            {
                var form = await ctx.Request.ReadFormAsync();
                string method = form["method"];
                var parameters = (JObject)Stub.Parse(form["parameters"]) ?? new JObject();
                JObject answer;
                lock (gate)
                {
                    try
                    {
                        if (ctx.Request.Headers["X-BLToken"] != (string)seed["token"]) throw new ApiError("ERROR_BAD_TOKEN", "Invalid user token");
                        if (method == null || !methods.TryGetValue(method, out var call)) throw new ApiError("ERROR_UNKNOWN_METHOD", "An unknown method " + method);
                        answer = new JObject { ["status"] = "SUCCESS" };
                        answer.Merge(call(parameters));
                    }
                    catch (ApiError e)
                    {
                        answer = new JObject { ["status"] = "ERROR", ["error_code"] = e.Code, ["error_message"] = e.Message };
                    }
                }
                await Stub.Write(ctx, answer);
            });
        }

        private static Dictionary<string, Func<JObject, JObject>> Methods(JObject seed)
        {
            var orders = (JArray)seed["orders"];
            var journal = (JArray)seed["journal"];
            var packages = (JArray)seed["packages"];
            var invoices = (JArray)seed["invoices"];
            long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            JToken Catalogue(JObject p) => seed["inventories"].FirstOrDefault(i => (string)i["inventory_id"] == (string)p["inventory_id"]);
            // A catalogue listed in "inventories" exists even while the seed gives it no products.
            JObject Inventory(JObject p) => (JObject)seed["products"][(string)p["inventory_id"] ?? ""]
                ?? (Catalogue(p) != null ? (JObject)(seed["products"][(string)p["inventory_id"]] = new JObject()) : null)
                ?? throw new ApiError("ERROR_INVENTORY_NOT_FOUND", "Inventory " + p["inventory_id"] + " not found");
            JToken Order(JObject p) => orders.FirstOrDefault(o => (long)o["order_id"] == (long?)p["order_id"])
                ?? throw new ApiError("ERROR_ORDER_NOT_FOUND", "Order " + p["order_id"] + " not found");
            JToken Package(JObject p) => packages.FirstOrDefault(k => (long)k["package_id"] == (long?)p["package_id"] && (string)k["courier_code"] == (string)p["courier_code"])
                ?? throw new ApiError("ERROR_PACKAGE_NOT_FOUND", "Package " + p["package_id"] + " not found");
            JToken Invoice(JObject p) => invoices.FirstOrDefault(i => (long)i["invoice_id"] == (long?)p["invoice_id"])
                ?? throw new ApiError("ERROR_INVOICE_NOT_FOUND", "Invoice " + p["invoice_id"] + " not found");
            IEnumerable<JProperty> Page(JObject inventory, JObject p, bool variants) => inventory.Properties()
                .Where(x => variants || ((long?)x.Value["parent_id"] ?? 0) == 0).Skip(((int?)p["page"] ?? 1) * 1000 - 1000).Take(1000);
            decimal Total(JToken map) => map is JObject m ? m.Properties().Sum(x => (decimal)x.Value) : 0;
            void Log(long orderId, int type, long objectId) => journal.Add(new JObject
                { ["log_id"] = Stub.NextId(journal, "log_id"), ["log_type"] = type, ["order_id"] = orderId, ["object_id"] = objectId, ["date"] = Now() });
            JObject Set(JToken target, JObject p, params string[] skip)
            {
                foreach (var field in p.Properties().Where(x => !skip.Contains(x.Name))) target[field.Name] = field.Value;
                return new JObject();
            }
            JObject Update(JObject p, string field)
            {
                var inventory = Inventory(p);
                int counter = 0;
                var warnings = new JObject();
                foreach (var item in ((JObject)p["products"]).Properties())
                {
                    if (inventory[item.Name] is not JObject product) { warnings[item.Name] = "Product " + item.Name + " not found"; continue; }
                    ((JObject)(product[field] ??= new JObject())).Merge(item.Value);
                    counter++;
                }
                return new JObject { ["counter"] = counter, ["warnings"] = warnings };
            }
            // No courier is contacted: the package number, the inner number "IN" plus the id and
            // the zero tracking status are made up here and never change, and getLabel returns a
            // short text behind a PDF header, where Baselinker registers the parcel with the
            // courier and returns the courier's label and tracking.
            JObject AddPackage(JObject p, string number)
            {
                var order = Order(p);
                var id = Stub.NextId(packages, "package_id");
                packages.Add(new JObject
                {
                    ["package_id"] = id, ["order_id"] = order["order_id"], ["courier_code"] = p["courier_code"], ["courier_package_nr"] = number,
                    ["courier_inner_number"] = "IN" + id, ["courier_other_name"] = "", ["tracking_status"] = 0, ["tracking_status_date"] = Now(),
                    ["tracking_delivery_days"] = 0, ["tracking_url"] = "",
                });
                Log((long)order["order_id"], 9, id);
                return new JObject { ["package_id"] = id, ["package_number"] = number, ["courier_inner_number"] = "IN" + id };
            }

            return new Dictionary<string, Func<JObject, JObject>>
            {
                ["getInventories"] = p => new JObject { ["inventories"] = seed["inventories"] },
                ["getInventoryPriceGroups"] = p => new JObject { ["price_groups"] = seed["price_groups"] },
                ["getInventoryAvailableTextFieldKeys"] = p =>
                {
                    Inventory(p);
                    return new JObject { ["text_field_keys"] = seed["text_field_keys"]?[(string)p["inventory_id"]] ?? new JObject() };
                },
                ["getInventoryExtraFields"] = p => new JObject { ["extra_fields"] = seed["extra_fields"] },
                ["addInventoryProduct"] = p =>
                {
                    var inventory = Inventory(p);
                    var id = seed["products"].Children<JProperty>().SelectMany(i => ((JObject)i.Value).Properties()).Select(x => long.Parse(x.Name)).DefaultIfEmpty(0).Max() + 1;
                    var product = new JObject();
                    Set(product, p, "inventory_id", "product_id");
                    inventory[id.ToString()] = product;
                    return new JObject { ["product_id"] = id, ["warnings"] = new JObject() };
                },
                ["getInventoryProductsList"] = p => new JObject
                {
                    // price_brutto is the price in the catalogue's default price group.
                    ["products"] = new JObject(Page(Inventory(p), p, (bool?)p["include_variants"] == true).Select(x => new JProperty(x.Name, new JObject
                    {
                        ["id"] = long.Parse(x.Name), ["ean"] = x.Value["ean"], ["sku"] = x.Value["sku"], ["name"] = x.Value["name"] ?? x.Value["text_fields"]?["name"],
                        ["quantity"] = Total(x.Value["stock"]), ["price_brutto"] = x.Value["prices"]?[(string)Catalogue(p)?["default_price_group"] ?? ""] ?? 0, ["parent_id"] = x.Value["parent_id"] ?? 0,
                    })))
                },
                ["getInventoryProductsData"] = p =>
                {
                    var inventory = Inventory(p);
                    return new JObject { ["products"] = new JObject(p["products"].Select(id => inventory[(string)id] is JToken x ? new JProperty((string)id, x) : null).Where(x => x != null)) };
                },
                ["getInventoryProductsStock"] = p =>
                {
                    var inventory = Inventory(p);
                    return new JObject
                    {
                        ["products"] = new JObject(Page(inventory, p, false).Select(x => new JProperty(x.Name, new JObject
                        {
                            ["product_id"] = long.Parse(x.Name), ["stock"] = x.Value["stock"] ?? new JObject(),
                            ["variants"] = new JObject(inventory.Properties().Where(v => (string)v.Value["parent_id"] == x.Name).Select(v => new JProperty(v.Name, v.Value["stock"] ?? new JObject()))),
                        })))
                    };
                },
                ["updateInventoryProductsStock"] = p => Update(p, "stock"),
                ["updateInventoryProductsPrices"] = p => Update(p, "prices"),
                ["getOrders"] = p =>
                {
                    IEnumerable<JToken> list = orders.Where(o => (bool)o["confirmed"] || (bool?)p["get_unconfirmed_orders"] == true);
                    string cursor = p["date_confirmed_from"] != null ? "date_confirmed" : p["date_from"] != null ? "date_add" : "order_id";
                    foreach (var (param, field) in new[] { ("order_id", "order_id"), ("status_id", "order_status_id"), ("filter_order_source_id", "order_source_id"), ("filter_shop_order_id", "shop_order_id") })
                        if (p[param] != null) list = list.Where(o => (long)o[field] == (long)p[param]);
                    foreach (var (param, field) in new[] { ("id_from", "order_id"), ("date_from", "date_add"), ("date_confirmed_from", "date_confirmed") })
                        if (p[param] != null) list = list.Where(o => (long)o[field] >= (long)p[param]);
                    if (p["filter_order_source"] != null) list = list.Where(o => (string)o["order_source"] == (string)p["filter_order_source"]);
                    if (p["filter_email"] != null) list = list.Where(o => string.Equals((string)o["email"], (string)p["filter_email"], StringComparison.OrdinalIgnoreCase));
                    return new JObject { ["orders"] = new JArray(list.OrderBy(o => (long)o[cursor]).ThenBy(o => (long)o["order_id"]).Take(100)) };
                },
                ["setOrderStatus"] = p =>
                {
                    var order = Order(p);
                    if (!seed["order_statuses"].Any(s => (int)s["id"] == (int?)p["status_id"])) throw new ApiError("ERROR_STATUS_NOT_FOUND", "Status " + p["status_id"] + " not found");
                    order["order_status_id"] = p["status_id"];
                    order["date_in_status"] = Now();
                    Log((long)order["order_id"], 18, (long)p["status_id"]);
                    return new JObject();
                },
                ["setOrderFields"] = p => Set(Order(p), p, "order_id"),
                ["setOrderProductFields"] = p => Set(Order(p)["products"].FirstOrDefault(x => (long)x["order_product_id"] == (long?)p["order_product_id"])
                    ?? throw new ApiError("ERROR_ORDER_PRODUCT_NOT_FOUND", "Order product " + p["order_product_id"] + " not found"), p, "order_id", "order_product_id"),
                ["getOrderStatusList"] = p => new JObject { ["statuses"] = seed["order_statuses"] },
                ["getOrderSources"] = p => new JObject { ["sources"] = seed["order_sources"] },
                ["getOrderPaymentsHistory"] = p => new JObject { ["payments"] = seed["payments"][((long)Order(p)["order_id"]).ToString()] ?? new JArray() },
                ["getJournalList"] = p => new JObject
                {
                    ["logs"] = new JArray(journal.Where(j => (long)j["log_id"] >= ((long?)p["last_log_id"] ?? 0)
                                                        && (p["log_type"] is not JArray types || types.Any(t => (int)t == (int)j["log_type"]))
                                                        && (p["order_id"] == null || (long)j["order_id"] == (long)p["order_id"])).Take(100))
                },
                ["getCouriersList"] = p => new JObject { ["couriers"] = seed["couriers"] },
                ["getCourierFields"] = p => (JObject)seed["courier_fields"][(string)p["courier_code"] ?? ""]?.DeepClone()
                    ?? throw new ApiError("ERROR_COURIER_NOT_FOUND", "Courier " + p["courier_code"] + " not found"),
                ["getCourierAccounts"] = p => new JObject { ["accounts"] = seed["courier_accounts"][(string)p["courier_code"] ?? ""]
                    ?? throw new ApiError("ERROR_COURIER_NOT_FOUND", "Courier " + p["courier_code"] + " not found") },
                ["createPackage"] = p => AddPackage(p, ((string)p["courier_code"] ?? "").ToUpperInvariant() + (600000000 + Stub.NextId(packages, "package_id"))),
                ["createPackageManual"] = p => AddPackage(p, (string)p["package_number"]),
                ["getOrderPackages"] = p =>
                {
                    var orderId = (long)Order(p)["order_id"];
                    return new JObject { ["packages"] = new JArray(packages.Where(k => (long)k["order_id"] == orderId)) };
                },
                ["getLabel"] = p => new JObject
                {
                    ["extension"] = "pdf",
                    ["label"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("%PDF-1.4 placeholder label " + Package(p)["courier_package_nr"])),
                },
                ["deleteCourierPackage"] = p =>
                {
                    var package = Package(p);
                    packages.Remove(package);
                    Log((long)package["order_id"], 10, (long)package["package_id"]);
                    return new JObject();
                },
                ["addInvoice"] = p =>
                {
                    var order = Order(p);
                    var series = seed["invoice_series"].FirstOrDefault(s => p["series_id"] == null || (long)s["id"] == (long)p["series_id"])
                        ?? throw new ApiError("ERROR_SERIES_NOT_FOUND", "Series " + p["series_id"] + " not found");
                    var inSeries = invoices.Count(i => (long)i["series_id"] == (long)series["id"]) + 1;
                    var brutto = order["products"].Sum(x => (decimal)x["price_brutto"] * (decimal)x["quantity"]) + ((decimal?)order["delivery_price"] ?? 0);
                    var id = Stub.NextId(invoices, "invoice_id");
                    invoices.Add(new JObject
                    {
                        ["invoice_id"] = id, ["order_id"] = order["order_id"], ["series_id"] = series["id"],
                        ["number"] = (string)series["prefix"] + inSeries + "/" + DateTime.UtcNow.Year, ["date_add"] = Now(), ["date_sell"] = Now(),
                        ["currency"] = order["currency"], ["total_price_brutto"] = brutto, ["vat_exemption"] = (bool?)p["vat_exemption"] ?? false,
                    });
                    Log((long)order["order_id"], 7, id);
                    return new JObject { ["invoice_id"] = id };
                },
                ["addOrderInvoiceFile"] = p =>
                {
                    var invoice = Invoice(p);
                    invoice["external_file"] = p["external_file"];
                    invoice["external_invoice_number"] = p["external_invoice_number"];
                    return new JObject();
                },
                ["getInvoices"] = p =>
                {
                    IEnumerable<JToken> list = invoices;
                    foreach (var (param, field, from) in new[] { ("invoice_id", "invoice_id", false), ("order_id", "order_id", false), ("series_id", "series_id", false),
                                                                 ("date_from", "date_add", true), ("id_from", "invoice_id", true) })
                        if (p[param] != null) list = list.Where(i => from ? (long)i[field] >= (long)p[param] : (long)i[field] == (long)p[param]);
                    var page = list.OrderBy(i => (long)i["date_add"]).ThenBy(i => (long)i["invoice_id"]).Take(100).Select(i => (JObject)i.DeepClone()).ToList();
                    page.ForEach(i => i.Remove("external_file"));
                    return new JObject { ["invoices"] = new JArray(page) };
                },
                ["getInvoiceFile"] = p =>
                {
                    var invoice = Invoice(p);
                    // With get_external_invoice the uploaded file and its number, else the invoice's own.
                    bool external = (bool?)p["get_external_invoice"] == true;
                    // Without get_external_invoice the file is one line of text behind a PDF
                    // header, not a rendered invoice document as Baselinker returns.
                    return new JObject
                    {
                        ["invoice"] = external ? invoice["external_file"] : "data:" + Convert.ToBase64String(Encoding.UTF8.GetBytes("%PDF-1.4 placeholder invoice " + invoice["number"])),
                        ["invoice_number"] = external ? invoice["external_invoice_number"] : invoice["number"],
                    };
                },
            };
        }
    }
}

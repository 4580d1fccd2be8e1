/*
 * Defines the data shapes exchanged with the BaseLinker API: catalogue inventories, price groups
 * and products, orders with their line items, the order journal, statuses, payments, packages,
 * couriers and invoices. Newtonsoft.Json maps each property to a snake_case JSON key through
 * JsonProperty. JsonExtensionData dictionaries hold any keys a model does not declare. Timestamps
 * stay as raw Unix seconds in long fields, and read-only properties turn them into dates through
 * UnixTime. BlUpdateResult.WarningMap reduces a warnings payload that can arrive as an object or
 * an array to one id-to-message dictionary. The two request types expose a Clone method, so a
 * caller can change a copy's fields without touching the original.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IntegrationClients.Baselinker
{
    // ---------------------------------------------------------------
    // Catalogue / products
    // ---------------------------------------------------------------

    public class BlInventory
    {
        /// <summary>
        /// A long id, unlike Warehouses and DefaultWarehouse, which are kept as strings.
        /// </summary>
        [JsonProperty("inventory_id")] public long InventoryId { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
        [JsonProperty("description")] public string? Description { get; set; }
        [JsonProperty("languages")] public List<string>? Languages { get; set; }
        [JsonProperty("default_language")] public string? DefaultLanguage { get; set; }
        [JsonProperty("price_groups")] public List<long>? PriceGroups { get; set; }
        [JsonProperty("default_price_group")] public long DefaultPriceGroup { get; set; }
        [JsonProperty("warehouses")] public List<string>? Warehouses { get; set; }
        [JsonProperty("default_warehouse")] public string? DefaultWarehouse { get; set; }
        [JsonProperty("reservations")] public bool Reservations { get; set; }
        [JsonProperty("is_default")] public bool IsDefault { get; set; }
    }

    public class BlPriceGroup
    {
        [JsonProperty("price_group_id")] public long PriceGroupId { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
        [JsonProperty("description")] public string? Description { get; set; }
        [JsonProperty("currency")] public string? Currency { get; set; }
        [JsonProperty("is_default")] public bool IsDefault { get; set; }
        [JsonProperty("price_group_type")] public string? PriceGroupType { get; set; }
        [JsonProperty("source_price_group_id")] public long SourcePriceGroupId { get; set; }
        /// <summary>
        /// These two fields take part in pricing only through the API. No code here applies them to
        /// a price.
        /// </summary>
        [JsonProperty("price_multiplier")] public decimal PriceMultiplier { get; set; }
        [JsonProperty("price_addition")] public decimal PriceAddition { get; set; }

        /// <summary>
        /// True only for a case-insensitive match of PriceGroupType against
        /// "dependent_on_price_group", so "Dependent_On_Price_Group" counts. A null or any other
        /// type gives false, because string.Equals returns false when one side is null.
        /// </summary>
        [JsonIgnore]
        public bool IsDependent => string.Equals(PriceGroupType, "dependent_on_price_group", StringComparison.OrdinalIgnoreCase);
    }

    public class BlInventoryProduct
    {
        /// <summary>
        /// The catalogue item id.
        /// </summary>
        [JsonIgnore] public long Id { get; set; }
        /// <summary>
        /// Id above is marked JsonIgnore, so deserialization never fills it. It stays 0 until code
        /// sets it, and it is left out when the object is serialized.
        /// </summary>
        [JsonProperty("ean")] public string? Ean { get; set; }
        [JsonProperty("sku")] public string? Sku { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
        [JsonProperty("quantity")] public decimal Quantity { get; set; }
        [JsonProperty("price_brutto")] public decimal PriceBrutto { get; set; }
        [JsonProperty("parent_id")] public long ParentId { get; set; }
        /// <summary>
        /// Keys are strings, whatever the JSON object names hold. A price group or warehouse id
        /// therefore has to be formatted as text to look up an entry.
        /// </summary>
        [JsonProperty("prices")] public Dictionary<string, decimal>? Prices { get; set; }
        [JsonProperty("stock")] public Dictionary<string, decimal>? Stock { get; set; }
        /// <summary>
        /// Collects every JSON property with no matching member above, so unknown product
        /// attributes survive a read and are written back on serialization.
        /// </summary>
        [JsonExtensionData] public IDictionary<string, JToken>? Extra { get; set; }
    }

    public class BlProductStock
    {
        /// <summary>
        /// As with BlInventoryProduct.Id, JsonIgnore means this id is neither read from nor written
        /// to JSON, so the caller has to assign it.
        /// </summary>
        [JsonIgnore] public long Id { get; set; }
        [JsonProperty("product_id")] public long ProductId { get; set; }
        /// <summary>variant id -> warehouse -> stock</summary>
        [JsonProperty("variants")] public Dictionary<string, Dictionary<string, decimal>>? Variants { get; set; }
        /// <summary>
        /// Holds any stock payload keys besides product_id and variants.
        /// </summary>
        [JsonExtensionData] public IDictionary<string, JToken>? Extra { get; set; }
    }

    /// <summary>
    /// Warnings is kept as a raw JToken because the shape varies, and WarningMap below handles both
    /// an object and an array.
    /// </summary>
    public class BlUpdateResult
    {
        /// <summary>Number of objects actually updated.</summary>
        [JsonProperty("counter")] public int Counter { get; set; }
        /// <summary>Object id (key) -> warning message, when BaseLinker reported any.</summary>
        [JsonProperty("warnings")] public JToken? Warnings { get; set; }

        /// <summary>
        /// Builds a new dictionary on every read, so changes to the returned map are not kept and
        /// repeated reads repeat the parsing work.
        /// </summary>
        [JsonIgnore]
        public Dictionary<long, string> WarningMap
        {
            get
            {
                // Anything other than a JObject or JArray, such as null, a string or a number,
                // leaves the map empty.
                var map = new Dictionary<long, string>();
                if (Warnings is JObject obj)
                {
                    // For the object form {"123":"low stock","abc":"x"}, only "123" parses as a
                    // long, so the result is {123: "low stock"}. Names that are not numeric are
                    // dropped without notice.
                    foreach (var property in obj.Properties())
                    {
                        // A string value is taken as its text. Any other token is stored as
                        // compact JSON, so {"5":{"code":1}} maps 5 to {"code":1}.
                        if (long.TryParse(property.Name, out var id))
                            map[id] = property.Value.Type == JTokenType.String ? (string)property.Value! : property.Value.ToString(Formatting.None);
                    }
                }
                else if (Warnings is JArray array)
                {
                    // For the array form, the position becomes the key. ["a", null, 7] yields {0:
                    // "a", 2: "7"}, and the gap at 1 is kept instead of renumbering.
                    for (var i = 0; i < array.Count; i++)
                    {
                        // Null entries are skipped, so only positions that carry a warning appear
                        // in the map.
                        if (array[i].Type != JTokenType.Null)
                            map[i] = array[i].Type == JTokenType.String ? (string)array[i]! : array[i].ToString(Formatting.None);
                    }
                }
                // The map is never null. An absent or unrecognised warnings value gives an empty
                // dictionary.
                return map;
            }
        }
    }

    /// <summary>
    /// A plain result holder with no JSON attributes. Warnings has only a getter and starts empty,
    /// so callers add entries to it instead of replacing the dictionary.
    /// </summary>
    public class BlUpdateOutcome
    {
        public int Counter { get; set; }
        public Dictionary<long, string> Warnings { get; } = new Dictionary<long, string>();
    }

    // ---------------------------------------------------------------
    // Orders
    // ---------------------------------------------------------------

    internal static class UnixTime
    {
        /// <summary>
        /// DateTimeKind.Utc makes both conversions below work on UTC instants, not local time.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Zero or a negative value means no date and gives null, so an unset field that defaults
        /// to 0 reads as null. 86400 gives one day after the epoch, with an offset of zero.
        /// </summary>
        public static DateTimeOffset? ToDate(long seconds) => seconds > 0
            ? new DateTimeOffset(Epoch.AddSeconds(seconds))
            : (DateTimeOffset?)null;

        /// <summary>
        /// The date is converted to UTC first, so the same instant gives the same number whatever
        /// its offset. The cast truncates toward zero: 1.9 seconds after the epoch gives 1, and
        /// instants before the epoch give negative values.
        /// </summary>
        public static long FromDate(DateTimeOffset date) => (long)(date.UtcDateTime - Epoch).TotalSeconds;
    }

    /// <summary>
    /// Kursor stronicowania GetAllOrdersAsync.
    /// </summary>
    public enum OrdersPaging
    {
        /// <summary>id_from</summary>
        Id,
        /// <summary>date_from</summary>
        DateAdd,
        /// <summary>date_confirmed_from</summary>
        DateConfirmed
    }

    /// <summary>
    /// Every filter is nullable, so a filter that is not set can be told apart from a real zero or
    /// false value.
    /// </summary>
    public class GetOrdersRequest
    {
        [JsonProperty("order_id")] public long? OrderId { get; set; }
        /// <summary>
        /// The date filters take Unix seconds, which UnixTime.FromDate produces from a
        /// DateTimeOffset.
        /// </summary>
        [JsonProperty("date_confirmed_from")] public long? DateConfirmedFrom { get; set; }
        [JsonProperty("date_from")] public long? DateFrom { get; set; }
        [JsonProperty("id_from")] public long? IdFrom { get; set; }
        [JsonProperty("get_unconfirmed_orders")] public bool? GetUnconfirmedOrders { get; set; }
        [JsonProperty("include_custom_extra_fields")] public bool? IncludeCustomExtraFields { get; set; }
        [JsonProperty("status_id")] public int? StatusId { get; set; }
        [JsonProperty("filter_email")] public string? FilterEmail { get; set; }
        [JsonProperty("filter_order_source")] public string? FilterOrderSource { get; set; }
        [JsonProperty("filter_order_source_id")] public int? FilterOrderSourceId { get; set; }
        [JsonProperty("filter_shop_order_id")] public long? FilterShopOrderId { get; set; }

        /// <summary>
        /// A shallow copy is enough here, because every field is a nullable value type or an
        /// immutable string. Changing a clone, for example moving IdFrom forward for the next page,
        /// leaves the original untouched.
        /// </summary>
        public GetOrdersRequest Clone() => (GetOrdersRequest)MemberwiseClone();
    }

    public class BlOrder
    {
        [JsonProperty("order_id")] public long OrderId { get; set; }
        [JsonProperty("shop_order_id")] public long ShopOrderId { get; set; }
        [JsonProperty("external_order_id")] public string? ExternalOrderId { get; set; }
        [JsonProperty("order_source")] public string? OrderSource { get; set; }
        [JsonProperty("order_source_id")] public long OrderSourceId { get; set; }
        [JsonProperty("order_source_info")] public string? OrderSourceInfo { get; set; }
        [JsonProperty("order_status_id")] public int OrderStatusId { get; set; }
        [JsonProperty("confirmed")] public bool Confirmed { get; set; }
        /// <summary>
        /// These three fields hold raw Unix seconds, and the JsonIgnore properties further down
        /// convert them to dates.
        /// </summary>
        [JsonProperty("date_confirmed")] public long DateConfirmed { get; set; }
        [JsonProperty("date_add")] public long DateAdd { get; set; }
        [JsonProperty("date_in_status")] public long DateInStatus { get; set; }
        [JsonProperty("user_login")] public string? UserLogin { get; set; }
        [JsonProperty("phone")] public string? Phone { get; set; }
        [JsonProperty("email")] public string? Email { get; set; }
        [JsonProperty("user_comments")] public string? UserComments { get; set; }
        [JsonProperty("admin_comments")] public string? AdminComments { get; set; }
        [JsonProperty("currency")] public string? Currency { get; set; }
        [JsonProperty("payment_method")] public string? PaymentMethod { get; set; }
        [JsonProperty("payment_method_cod")] public string? PaymentMethodCod { get; set; }
        [JsonProperty("payment_done")] public decimal PaymentDone { get; set; }
        [JsonProperty("delivery_method")] public string? DeliveryMethod { get; set; }
        [JsonProperty("delivery_price")] public decimal DeliveryPrice { get; set; }
        [JsonProperty("delivery_package_module")] public string? DeliveryPackageModule { get; set; }
        [JsonProperty("delivery_package_nr")] public string? DeliveryPackageNr { get; set; }
        [JsonProperty("delivery_fullname")] public string? DeliveryFullname { get; set; }
        [JsonProperty("delivery_company")] public string? DeliveryCompany { get; set; }
        [JsonProperty("delivery_address")] public string? DeliveryAddress { get; set; }
        [JsonProperty("delivery_city")] public string? DeliveryCity { get; set; }
        [JsonProperty("delivery_postcode")] public string? DeliveryPostcode { get; set; }
        [JsonProperty("delivery_country")] public string? DeliveryCountry { get; set; }
        [JsonProperty("delivery_country_code")] public string? DeliveryCountryCode { get; set; }
        [JsonProperty("delivery_point_id")] public string? DeliveryPointId { get; set; }
        [JsonProperty("delivery_point_name")] public string? DeliveryPointName { get; set; }
        [JsonProperty("delivery_point_address")] public string? DeliveryPointAddress { get; set; }
        [JsonProperty("delivery_point_postcode")] public string? DeliveryPointPostcode { get; set; }
        [JsonProperty("delivery_point_city")] public string? DeliveryPointCity { get; set; }
        [JsonProperty("invoice_fullname")] public string? InvoiceFullname { get; set; }
        [JsonProperty("invoice_company")] public string? InvoiceCompany { get; set; }
        [JsonProperty("invoice_nip")] public string? InvoiceNip { get; set; }
        [JsonProperty("invoice_address")] public string? InvoiceAddress { get; set; }
        [JsonProperty("invoice_city")] public string? InvoiceCity { get; set; }
        [JsonProperty("invoice_postcode")] public string? InvoicePostcode { get; set; }
        [JsonProperty("invoice_country")] public string? InvoiceCountry { get; set; }
        [JsonProperty("invoice_country_code")] public string? InvoiceCountryCode { get; set; }
        /// <summary>
        /// Kept as a string, not a bool, so whatever text the API sends is read unchanged.
        /// </summary>
        [JsonProperty("want_invoice")] public string? WantInvoice { get; set; }
        [JsonProperty("extra_field_1")] public string? ExtraField1 { get; set; }
        [JsonProperty("extra_field_2")] public string? ExtraField2 { get; set; }
        [JsonProperty("order_page")] public string? OrderPage { get; set; }
        [JsonProperty("pick_state")] public int PickState { get; set; }
        [JsonProperty("pack_state")] public int PackState { get; set; }

        /// <summary>
        /// Any order attributes BaseLinker returns that this model doesn't have dedicated
        /// properties for, preserved as raw JSON so they can be read back.
        /// </summary>
        [JsonExtensionData] public IDictionary<string, JToken>? Extra { get; set; }

        /// <summary>
        /// Each of these is null when its raw field is 0 or less, which includes a key missing from
        /// the JSON and so left at its default of 0.
        /// </summary>
        [JsonIgnore] public DateTimeOffset? DateConfirmedUtc => UnixTime.ToDate(DateConfirmed);
        [JsonIgnore] public DateTimeOffset? DateAddUtc => UnixTime.ToDate(DateAdd);
        [JsonIgnore] public DateTimeOffset? DateInStatusUtc => UnixTime.ToDate(DateInStatus);

        /// <summary>
        /// Starts as an empty list, so an order without a "products" key still has a non-null list
        /// to iterate.
        /// </summary>
        [JsonProperty("products")] public List<BlOrderProduct> Products { get; set; } = new List<BlOrderProduct>();
    }

    public class BlOrderProduct
    {
        [JsonProperty("storage")] public string? Storage { get; set; }
        /// <summary>
        /// StorageId is numeric while ProductId and VariantId below are strings, so the ids are not
        /// all of one type.
        /// </summary>
        [JsonProperty("storage_id")] public long StorageId { get; set; }
        [JsonProperty("order_product_id")] public long OrderProductId { get; set; }
        [JsonProperty("product_id")] public string? ProductId { get; set; }
        [JsonProperty("variant_id")] public string? VariantId { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
        [JsonProperty("attributes")] public string? Attributes { get; set; }
        [JsonProperty("sku")] public string? Sku { get; set; }
        [JsonProperty("ean")] public string? Ean { get; set; }
        [JsonProperty("location")] public string? Location { get; set; }
        [JsonProperty("warehouse_id")] public long WarehouseId { get; set; }
        [JsonProperty("auction_id")] public string? AuctionId { get; set; }
        [JsonProperty("price_brutto")] public decimal PriceBrutto { get; set; }
        [JsonProperty("tax_rate")] public decimal TaxRate { get; set; }
        [JsonProperty("quantity")] public decimal Quantity { get; set; }
        [JsonProperty("weight")] public decimal Weight { get; set; }
        [JsonProperty("bundle_id")] public long BundleId { get; set; }

        /// <summary>Preserved raw, so the various ids and metadata can be read back without a fixed model for each.</summary>
        [JsonExtensionData] public IDictionary<string, JToken>? Extra { get; set; }
    }

    // ---------------------------------------------------------------
    // Journal, statuses and payments
    // ---------------------------------------------------------------

    public class BlJournalEntry
    {
        [JsonProperty("log_id")] public long LogId { get; set; }
        [JsonProperty("log_type")] public int LogType { get; set; }
        [JsonProperty("order_id")] public long OrderId { get; set; }
        [JsonProperty("object_id")] public long ObjectId { get; set; }
        [JsonProperty("date")] public long Date { get; set; }
        /// <summary>
        /// Uses the same rule as the order dates: a raw value of 0 or less gives null.
        /// </summary>
        [JsonIgnore] public DateTimeOffset? DateUtc => UnixTime.ToDate(Date);
    }

    public class BlOrderStatus
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
        [JsonProperty("name_for_customer")] public string? NameForCustomer { get; set; }
    }

    public class BlPayment
    {
        [JsonProperty("paid_before")] public decimal PaidBefore { get; set; }
        [JsonProperty("paid_after")] public decimal PaidAfter { get; set; }
        [JsonProperty("total_price")] public decimal TotalPrice { get; set; }
        [JsonProperty("currency")] public string? Currency { get; set; }
        [JsonProperty("external_payment_id")] public string? ExternalPaymentId { get; set; }
        /// <summary>
        /// Raw Unix seconds. Unlike the journal entry, this type has no property that converts it
        /// to a date.
        /// </summary>
        [JsonProperty("date")] public long Date { get; set; }
        [JsonProperty("comment")] public string? Comment { get; set; }
    }

    // ---------------------------------------------------------------
    // Order sources
    // ---------------------------------------------------------------

    public class BlOrderSource
    {
        /// <summary>
        /// No JsonProperty attributes here, so Newtonsoft would match these members by their C#
        /// names.
        /// </summary>
        public string? Type { get; set; }
        public long Id { get; set; }
        public string? Name { get; set; }
    }

    // ---------------------------------------------------------------
    // Packages, labels and invoices
    // ---------------------------------------------------------------

    public class BlPackage
    {
        /// <summary>
        /// Only tracking_status_date is a timestamp here, kept as raw seconds with no converted
        /// date property.
        /// </summary>
        [JsonProperty("package_id")] public long PackageId { get; set; }
        [JsonProperty("courier_package_nr")] public string? CourierPackageNr { get; set; }
        [JsonProperty("courier_inner_number")] public string? CourierInnerNumber { get; set; }
        [JsonProperty("courier_code")] public string? CourierCode { get; set; }
        [JsonProperty("courier_other_name")] public string? CourierOtherName { get; set; }
        [JsonProperty("tracking_status")] public int TrackingStatus { get; set; }
        [JsonProperty("tracking_status_date")] public long TrackingStatusDate { get; set; }
        [JsonProperty("tracking_delivery_days")] public int TrackingDeliveryDays { get; set; }
        [JsonProperty("tracking_url")] public string? TrackingUrl { get; set; }
        /// <summary>
        /// Holds any package keys without a property above.
        /// </summary>
        [JsonExtensionData] public IDictionary<string, JToken>? Extra { get; set; }
    }

    public class BlLabel
    {
        /// <summary>
        /// A plain holder with no JSON mapping. Content holds raw bytes, and Extension holds the
        /// file extension to go with them.
        /// </summary>
        public string? Extension { get; set; }
        public byte[]? Content { get; set; }
    }

    public class BlCourier
    {
        [JsonProperty("code")] public string? Code { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
    }

    public class BlCreatePackageRequest
    {
        [JsonProperty("order_id")] public long OrderId { get; set; }
        [JsonProperty("courier_code")] public string? CourierCode { get; set; }
        [JsonProperty("account_id")] public string? AccountId { get; set; }
        /// <summary>
        /// Courier form values, each an id paired with the value to send for that field.
        /// </summary>
        [JsonProperty("fields")] public List<BlCourierFieldValue>? Fields { get; set; }
        /// <summary>
        /// Each package is a free-form dictionary, so any package keys can be sent without a fixed
        /// model. Null values are allowed.
        /// </summary>
        [JsonProperty("packages")] public List<Dictionary<string, object?>>? Packages { get; set; }
    }

    public class BlCourierFieldValue
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("value")] public string? Value { get; set; }
    }

    public class BlCreatePackageResult
    {
        /// <summary>
        /// The fields returned after a package is created, matched by the JSON keys shown.
        /// </summary>
        [JsonProperty("package_id")] public long PackageId { get; set; }
        [JsonProperty("package_number")] public string? PackageNumber { get; set; }
        [JsonProperty("courier_inner_number")] public string? CourierInnerNumber { get; set; }
    }

    public class BlInvoice
    {
        [JsonProperty("invoice_id")] public long InvoiceId { get; set; }
        [JsonProperty("order_id")] public long OrderId { get; set; }
        [JsonProperty("series_id")] public long SeriesId { get; set; }
        [JsonProperty("number")] public string? Number { get; set; }
        [JsonProperty("date_add")] public long DateAdd { get; set; }
        [JsonProperty("date_sell")] public long DateSell { get; set; }
        /// <summary>
        /// DateAdd, DateSell and DatePayTo are raw Unix seconds and have no converted date
        /// properties.
        /// </summary>
        [JsonProperty("date_pay_to")] public long DatePayTo { get; set; }
        [JsonProperty("currency")] public string? Currency { get; set; }
        [JsonProperty("total_price_brutto")] public decimal TotalPriceBrutto { get; set; }
        [JsonProperty("total_price_netto")] public decimal TotalPriceNetto { get; set; }
        [JsonProperty("correcting_to_invoice_id")] public long CorrectingToInvoiceId { get; set; }
        /// <summary>
        /// Kept as an unparsed JToken, so its contents are not checked or typed here.
        /// </summary>
        [JsonProperty("correcting_data")] public JToken? CorrectingData { get; set; }
        /// <summary>
        /// Each invoice item stays a raw JObject, and callers read its fields by key.
        /// </summary>
        [JsonProperty("items")] public List<JObject>? Items { get; set; }
        /// <summary>
        /// Collects any invoice keys without a property above.
        /// </summary>
        [JsonExtensionData] public IDictionary<string, JToken>? Extra { get; set; }
    }

    public class GetInvoicesRequest
    {
        [JsonProperty("invoice_id")] public long? InvoiceId { get; set; }
        [JsonProperty("order_id")] public long? OrderId { get; set; }
        [JsonProperty("date_from")] public long? DateFrom { get; set; }
        [JsonProperty("id_from")] public long? IdFrom { get; set; }
        [JsonProperty("series_id")] public long? SeriesId { get; set; }
        /// <summary>
        /// Nullable like the order filters, so a filter that is not set can be told apart from
        /// false.
        /// </summary>
        [JsonProperty("get_external_invoices")] public bool? GetExternalInvoices { get; set; }

        /// <summary>
        /// A shallow copy gives an independent request here as well, since every field is a
        /// nullable value or a string.
        /// </summary>
        public GetInvoicesRequest Clone() => (GetInvoicesRequest)MemberwiseClone();
    }

    public class BlInvoiceFile
    {
        /// <summary>
        /// Pairs an invoice number with the raw bytes of its file, and has no JSON mapping.
        /// </summary>
        public string? Number { get; set; }
        public byte[]? Content { get; set; }
    }
}

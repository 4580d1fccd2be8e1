// One real job of each client against the stand-ins (stubs/StubServer), with the seed's credentials.
// Usage: dotnet run --project examples/Example -- [address, default http://127.0.0.1:5080]
using System;
using System.Collections.Generic;
using System.Linq;
using IntegrationClients.Apilo;
using IntegrationClients.Baselinker;
using IntegrationClients.Http;
using IntegrationClients.Velnofen;

string address = (args.Length > 0 ? args[0] : "http://127.0.0.1:5080").TrimEnd('/');

using (var baselinker = new BaselinkerClient("5012345-6012345-STUBTOKENABCDEFGHIJKLMN",
           new BaselinkerClientOptions { Endpoint = address + "/baselinker/connector.php" }))
{
    foreach (var order in await baselinker.GetOrdersAsync(new GetOrdersRequest { GetUnconfirmedOrders = true }))
        Console.WriteLine($"Baselinker order {order.OrderId}: {order.DeliveryFullname}, {order.Products.Count} product(s), {order.Currency}");
}

// The store starts with only an authorization code and no tokens; the stub's auth/token endpoint
// accepts this code while it equals the seed's authorizationCode.
var tokens = new InMemoryTokenStore(new TokenSet { AuthCode = "stub-apilo-code-7" });
using (var apilo = new ApiloClient(new ApiloClientOptions
       {
           BaseUrl = address + "/apilo/rest/",
           ClientId = "7",
           ClientSecret = "stub-apilo-secret-7",
       }, tokens))
{
    var account = await apilo.WhoAmIAsync();
    Console.WriteLine($"Apilo account {account.ClientId}: {account.Name}, valid to {account.ValidTo:yyyy-MM-dd}");
    // ApiloOrder has no own property for status or orderedAt, so both are read from the extension
    // data that Json.NET fills with the unmapped fields.
    foreach (var order in await apilo.GetAllOrdersAsync(new ApiloOrdersQuery()))
        Console.WriteLine($"Apilo order {order.Id}: status {order.Extra["status"]}, ordered at {(DateTimeOffset)order.Extra["orderedAt"]:yyyy-MM-dd HH:mm}");
}

using (var velnofen = new VelnofenClient(address + "/velnofen/", "sklep-api", "stub-velnofen-haslo"))
{
    var created = await velnofen.CreateOrderAsync(new List<VelnofenOrder>
    {
        new VelnofenOrder
        {
            // The number comes from the UTC time of day, e.g. 14:03:07 gives "ZAM-140307", so two
            // runs within the same second send the same number.
            OrderNb = "ZAM-" + DateTime.UtcNow.ToString("HHmmss"),
            Date = DateTime.UtcNow.ToString("s"),
            ReceiverName = "Jan Kowalski",
            City = "Warszawa",
            CountryCode = "PL",
            EspOrderLines = new List<VelnofenOrderLine> { new VelnofenOrderLine { Item = "KUB-001", Qty = 2 } },
        },
    });
    // Single expects exactly one created order back, as one was sent, and throws on none or more.
    var order = (await velnofen.GetOrderAsync(created.Single().Id)).Single();
    Console.WriteLine($"Velnofen order {order.Id} {order.OrderNb}: {order.Status}, {order.ReceiverName}, "
                      + string.Join(", ", order.EspOrderLines.Select(l => l.Item + " x " + l.Qty)));
}

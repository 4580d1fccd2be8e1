using Newtonsoft.Json.Linq;

namespace StubServer
{
    internal static class VelnofenStub
    {
        public static void Map(WebApplication app, JObject seed) { }
    }
}

using Newtonsoft.Json.Linq;

namespace StubServer
{
    internal static class BaselinkerStub
    {
        public static void Map(WebApplication app, JObject seed) { }
    }
}

/*
 * Newtonsoft.Json converter, read-only, that accepts an empty JSON array where a concrete
 * dictionary type is expected. Null yields null, an empty array yields an empty dictionary, and
 * any other token is passed to the serializer's Populate on the same instance.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IntegrationClients.Http
{
    /// <summary>
    /// Niektóre API zwracają pusty słownik jako [], a nie {}.
    /// Konwerter czyta pustą tablicę jako pusty słownik.
    /// </summary>
    public sealed class EmptyArrayAsDictionaryConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            // Only concrete types qualify, because ReadJson creates the instance with Activator.
            return typeof(System.Collections.IDictionary).IsAssignableFrom(objectType)
                   && !objectType.IsInterface && !objectType.IsAbstract;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Null) return null;

            // An existing instance is reused, so Populate adds into it rather than replacing it.
            var dict = existingValue ?? Activator.CreateInstance(objectType);
            if (token.Type == JTokenType.Array && !token.HasValues) return dict;

            using (var sub = token.CreateReader())
                serializer.Populate(sub, dict);
            return dict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

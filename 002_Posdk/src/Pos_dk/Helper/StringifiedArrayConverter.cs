/*
 * Reads a list that arrives either as a real JSON array or as a string holding JSON text, and
 * writes it back as an ordinary array. A JSON null gives null, and any other token throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Pos_dk.Helper
{
    public sealed class StringifiedArrayConverter<T> : JsonConverter<List<T>>
    {
        public override List<T> ReadJson(JsonReader reader, Type objectType, List<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartArray:
                    // Već je pravi niz -> deserijaliziraj kao obično
                    return serializer.Deserialize<List<T>>(reader);

                case JsonToken.String:
                    var s = (string)reader.Value;
                    // Empty or whitespace text yields an empty list rather than null.
                    if (string.IsNullOrWhiteSpace(s))
                        return new List<T>();

                    // The string is parsed as JSON again: "[1,2]" gives a two-item list, "{...}"
                    // gives a one-item list, and malformed text makes JToken.Parse throw.
                    var inner = JToken.Parse(s);
                    if (inner.Type == JTokenType.Array)
                        return inner.ToObject<List<T>>();

                    // Ljepa forma: "{...}" -> ovo element
                    return new List<T>() { inner.ToObject<T>() };

                case JsonToken.Null:
                    return null;

                default:
                    throw new JsonSerializationException($"Unexpected token {reader.TokenType} for List<{typeof(T).Name}>");
            }
        }

        public override void WriteJson(JsonWriter writer, List<T> value, JsonSerializer serializer)
        {
            // Output is always a plain array, so stringified input is not written back as a
            // string.
            serializer.Serialize(writer, value);
        }
    }
}

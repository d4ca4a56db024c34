/*
 * The serializer asks CanConvert about each type it meets. A match on reading goes to ReadValue,
 * which walks the token stream recursively. A match on writing goes to WriteJson, which calls
 * itself for nested dictionaries and lists and hands every other value back to the serializer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Chaos.Json
{
    /// <summary>
    /// Reads and writes untyped key/value data (Dictionary&lt;string, object&gt; and List&lt;object&gt;)
    /// as plain JSON objects and arrays, recursively, so nested values load as dictionaries, lists
    /// and primitives instead of JTokens. Every other type goes through the serializer unchanged.
    /// </summary>
    public class KeyValuesConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // The type must match exactly, so subclasses such as a Hash of string and object are
            // left to the serializer.
            return objectType == typeof(Dictionary<string, object>) || objectType == typeof(List<object>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return ReadValue(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is Dictionary<string, object> dictionary)
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> pair in dictionary)
                {
                    writer.WritePropertyName(pair.Key);
                    WriteJson(writer, pair.Value, serializer);
                }
                writer.WriteEndObject();
            }
            else if (value is List<object> list)
            {
                writer.WriteStartArray();
                foreach (object item in list)
                {
                    WriteJson(writer, item, serializer);
                }
                writer.WriteEndArray();
            }
            else
            {
                serializer.Serialize(writer, value);
            }
        }

        private static object ReadValue(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var dictionary = new Dictionary<string, object>();
                    // Stops on the first token that is not a property name, normally EndObject, so
                    // the reader ends on the object's closing token.
                    while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                    {
                        string key = (string)reader.Value;
                        // Moves from the name to the first token of its value before recursing.
                        reader.Read();
                        dictionary[key] = ReadValue(reader);
                    }
                    return dictionary;
                case JsonToken.StartArray:
                    var list = new List<object>();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        list.Add(ReadValue(reader));
                    }
                    return list;
                default:
                    // Primitives and null come back as reader.Value; for example
                    // {"a":[1,{"b":true}]} gives a dictionary whose "a" is a list holding 1 and a
                    // dictionary with "b" set to true.
                    return reader.Value;
            }
        }
    }
}

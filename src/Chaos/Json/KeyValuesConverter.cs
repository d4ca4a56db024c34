using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Chaos.Json
{
    /// <summary>
    /// Reads and writes untyped key/value data (Dictionary&lt;string, object&gt; and
    /// List&lt;object&gt;) as plain JSON objects and arrays, recursively, so nested values load as
    /// dictionaries, lists and CLR primitives instead of JTokens. Every other type is left to the
    /// default serializer.
    /// </summary>
    public class KeyValuesConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<string, object>) || objectType == typeof(List<object>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            object value = ReadValue(reader);
            if (value != null && !objectType.IsInstanceOfType(value))
            {
                throw new JsonSerializationException($"Unexpected JSON value for {objectType.Name} at {reader.Path}.");
            }
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            WriteValue(writer, value, serializer);
        }

        /// <summary>
        /// Reads the value starting at the current token and leaves the reader on its last token.
        /// </summary>
        private static object ReadValue(JsonReader reader)
        {
            while (reader.TokenType == JsonToken.Comment || reader.TokenType == JsonToken.None)
            {
                if (!reader.Read())
                {
                    throw new JsonSerializationException("Unexpected end of JSON.");
                }
            }

            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    return ReadObject(reader);
                case JsonToken.StartArray:
                    return ReadArray(reader);
                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    return reader.Value;
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                default:
                    throw new JsonSerializationException($"Unexpected token {reader.TokenType} at {reader.Path}.");
            }
        }

        private static Dictionary<string, object> ReadObject(JsonReader reader)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        string key = (string)reader.Value;
                        if (!reader.Read())
                        {
                            throw new JsonSerializationException("Unexpected end of JSON.");
                        }
                        dictionary[key] = ReadValue(reader);
                        break;
                    case JsonToken.Comment:
                        break;
                    case JsonToken.EndObject:
                        return dictionary;
                    default:
                        throw new JsonSerializationException($"Unexpected token {reader.TokenType} at {reader.Path}.");
                }
            }
            throw new JsonSerializationException("Unexpected end of JSON.");
        }

        private static List<object> ReadArray(JsonReader reader)
        {
            List<object> list = new List<object>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.Comment:
                        break;
                    case JsonToken.EndArray:
                        return list;
                    default:
                        list.Add(ReadValue(reader));
                        break;
                }
            }
            throw new JsonSerializationException("Unexpected end of JSON.");
        }

        private static void WriteValue(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Dictionary<string, object> dictionary = value as Dictionary<string, object>;
            if (dictionary != null)
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> pair in dictionary)
                {
                    writer.WritePropertyName(pair.Key);
                    WriteValue(writer, pair.Value, serializer);
                }
                writer.WriteEndObject();
                return;
            }

            List<object> list = value as List<object>;
            if (list != null)
            {
                writer.WriteStartArray();
                for (int i = 0; i < list.Count; i++)
                {
                    WriteValue(writer, list[i], serializer);
                }
                writer.WriteEndArray();
                return;
            }

            // Primitives and any other objects go through the serializer with its settings.
            serializer.Serialize(writer, value);
        }
    }
}

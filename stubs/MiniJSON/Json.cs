// Stands in for MiniJSON (Calvin Rien's Json.Serialize/Deserialize), handing on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Objects come back as Dictionary<string, object>, arrays as List<object>, whole numbers as long,
        // other numbers as double; null on bad input.
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    if (!reader.Read())
                    {
                        return null;
                    }
                    return ReadValue(reader);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // Input that ends inside an object or array is bad input.
        static JsonToken Next(JsonTextReader reader)
        {
            if (!reader.Read())
            {
                throw new JsonReaderException("Unexpected end of JSON");
            }
            return reader.TokenType;
        }

        static object ReadValue(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var dict = new Dictionary<string, object>();
                    while (Next(reader) != JsonToken.EndObject)
                    {
                        string key = (string)reader.Value;
                        Next(reader);
                        dict[key] = ReadValue(reader);
                    }
                    return dict;
                case JsonToken.StartArray:
                    var list = new List<object>();
                    while (Next(reader) != JsonToken.EndArray)
                    {
                        list.Add(ReadValue(reader));
                    }
                    return list;
                case JsonToken.Integer:
                    if (reader.Value is BigInteger)
                    {
                        return (double)(BigInteger)reader.Value;
                    }
                    return Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.String:
                case JsonToken.Boolean:
                    return reader.Value;
                default:
                    return null;
            }
        }

        // Takes IDictionary, IList, string, char, bool, numbers and null; anything else is written as its ToString().
        public static string Serialize(object obj)
        {
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text))
            {
                writer.StringEscapeHandling = StringEscapeHandling.EscapeNonAscii;
                WriteValue(writer, obj);
            }
            return text.ToString();
        }

        static void WriteValue(JsonTextWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else if (value is string || value is char)
            {
                writer.WriteValue(value.ToString());
            }
            else if (value is bool)
            {
                writer.WriteValue((bool)value);
            }
            else if (value is IDictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WritePropertyName(entry.Key.ToString());
                    WriteValue(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is IList)
            {
                writer.WriteStartArray();
                foreach (object item in (IList)value)
                {
                    WriteValue(writer, item);
                }
                writer.WriteEndArray();
            }
            else if (value is float)
            {
                writer.WriteRawValue(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is int || value is uint || value is long || value is sbyte
                     || value is byte || value is short || value is ushort || value is ulong)
            {
                writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is double || value is decimal)
            {
                writer.WriteRawValue(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteValue(value.ToString());
            }
        }
    }
}

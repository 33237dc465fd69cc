/*
 * Converts objects to and from MiniJSON's dictionary-and-list form and its text. Encoding asks
 * IJsonSerialization objects for their own representation. Decoding into a type tries three routes
 * in order: a static JsonDeserialize(Dictionary) method, then a constructor taking the dictionary,
 * then a parameterless constructor followed by IJsonSerialization.Deserialize. Property encoding
 * uses reflection, honours the ignore, key-renaming and encode-as-string attributes, and turns
 * dates, time spans and enums into numbers that the Decode helpers read back. FormatJson
 * pretty-prints a parsed dictionary with nested indentation.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Raltero.Utils.Json
{
    public static class JsonEncoder
    {
        /// <summary>
        /// Returns the result of Serialize() when the object implements IJsonSerialization and that
        /// result isn't null; otherwise it returns the object itself, leaving MiniJSON to handle
        /// it.
        /// </summary>
        public static object JsonEncode(object toBeSerialized)
        {
            if (toBeSerialized == null)
            {
                return null;
            }

            object value = null;
            var serializable = toBeSerialized as IJsonSerialization;
            if (serializable != null)
            {
                value = serializable.Serialize();
            }

            return value ?? toBeSerialized;
        }

        public static string Serialize(object toBeSerialized) => MiniJSON.Json.Serialize(toBeSerialized);

        public static void SerializeToFile(object toBeSerialized, string filePath)
        {
            // The text is built before the file is opened, so a serialization exception leaves the
            // file untouched. Passing false makes the writer overwrite rather than append.
            var text = Serialize(toBeSerialized);
            var sw = new StreamWriter(filePath, false);
            try
            {
                sw.Write(text);
            }
            finally
            {
                sw.Close();
            }
        }

        /// <summary>
        /// Gives null when the text parses to something other than a JSON object, such as an array
        /// or a number.
        /// </summary>
        public static Dictionary<string, object> Deserialize(string jsonString) =>
            MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;

        [Obsolete("Use T Deserialize<T>(Dictionary<string,object>)")]
        public static object DeserializeType(Type type, Dictionary<string, object> values)
        {
            Validation.CheckNotNull(type, "type");
            Validation.CheckNotNull(values, "values");
            // Looks for a static method of any visibility named JsonDeserialize that takes exactly
            // one Dictionary<string, object>; when found, it wins over every constructor.
            MethodInfo methodInfo = type.GetMethod(
                "JsonDeserialize",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new[]
                {
                    typeof(Dictionary<string, object>)
                },
                null);
            if (methodInfo != null)
            {
                return methodInfo.Invoke(null, new object[]
                {
                    values
                });
            }

            ConstructorInfo constructorInfo = type.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new[]
                {
                    typeof(Dictionary<string, object>)
                },
                null);
            if (constructorInfo != null)
            {
                return constructorInfo.Invoke(new object[]
                {
                    values
                });
            }

            // This last route works only for IJsonSerialization types; any other type that reaches
            // this point throws.
            if (typeof(IJsonSerialization).IsAssignableFrom(type))
            {
                constructorInfo = type.GetConstructor(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null,
                    Type.EmptyTypes,
                    null);
                if (constructorInfo != null)
                {
                    // The parameterless constructor builds an empty instance, and Deserialize then
                    // fills it from the dictionary.
                    var o = constructorInfo.Invoke(new object[0]) as IJsonSerialization;
                    o.Deserialize(values);
                    return o;
                }

                throw new ArgumentException(string.Format(
                    "Type {0} does not have a default constructor for deserialization", type.FullName));
            }

            throw new ArgumentException(string.Format("Type {0} could not be Json Deserialized", type.FullName));
        }

        public static T Deserialize<T>(Dictionary<string, object> values)
        {
            // Unlike DeserializeType there is no type argument to check, since T is always known.
            Validation.CheckNotNull(values, "values");
            var type = typeof(T);
            MethodInfo methodInfo = type.GetMethod(
                "JsonDeserialize",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new[]
                {
                    typeof(Dictionary<string, object>)
                },
                null);
            if (methodInfo != null)
            {
                // The cast throws InvalidCastException when JsonDeserialize returns something that
                // isn't a T.
                return (T)methodInfo.Invoke(null, new object[]
                {
                    values
                });
            }

            ConstructorInfo constructorInfo = type.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new[]
                {
                    typeof(Dictionary<string, object>)
                },
                null);
            if (constructorInfo != null)
            {
                return (T)constructorInfo.Invoke(new object[]
                {
                    values
                });
            }

            if (typeof(IJsonSerialization).IsAssignableFrom(type))
            {
                constructorInfo = type.GetConstructor(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null,
                    Type.EmptyTypes,
                    null);
                if (constructorInfo != null)
                {
                    var o = constructorInfo.Invoke(new object[0]) as IJsonSerialization;
                    o.Deserialize(values);
                    return (T)(object)o;
                }

                throw new ArgumentException(string.Format(
                    "Type {0} does not have a default constructor for deserialization", type.FullName));
            }

            throw new ArgumentException(string.Format("Type {0} could not be Json Deserialized", type.FullName));
        }

        /// <summary>
        /// Builds a dictionary from public instance property values. A property whose value is null
        /// is left out entirely rather than written as null.
        /// </summary>
        private static Dictionary<string, object> SerializeProperties(object toBeSerialized)
        {
            var jsonData = new Dictionary<string, object>();
            PropertyInfo[] properties =
                toBeSerialized.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var propertyInfo in properties)
            {
                // Skips properties the runtime marks as special names.
                if (propertyInfo.IsSpecialName)
                {
                    continue;
                }

                if (IsIgnored(propertyInfo))
                {
                    continue;
                }

                var value = propertyInfo.GetValue(toBeSerialized, null);
                if (value == null)
                {
                    continue;
                }

                // The encode-as-string attribute takes precedence over the date, time-span and
                // enum conversions below, and stores the value's ToString().
                var customAttributes = propertyInfo.GetCustomAttributes(typeof(JsonEncodeAsStringAttribute), false);
                if (customAttributes != null && customAttributes.Length > 0)
                {
                    jsonData.Add(GetKeyName(propertyInfo), value.ToString());
                    continue;
                }

                // DateTime and TimeSpan are stored as their tick count (a long), which
                // DecodeDateTime and DecodeTimeSpan turn back into values; enums are stored as
                // their int value.
                if (value is DateTime)
                {
                    value = ((DateTime)value).Ticks;
                }
                else if (value is TimeSpan)
                {
                    value = ((TimeSpan)value).Ticks;
                }
                else if (value.GetType().IsEnum)
                {
                    value = (int)value;
                }

                // Nested values go through JsonEncode so that IJsonSerialization members serialize
                // themselves. Dictionary.Add throws if two properties end up with the same key,
                // for example through JsonAsKey.
                jsonData.Add(GetKeyName(propertyInfo), JsonEncode(value));
            }

            return jsonData;
        }

        private static bool IsIgnored(PropertyInfo propertyInfo)
        {
            // Inherited attributes count too, because the lookup passes true.
            object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(JsonIgnoreAttribute), true);
            return customAttributes is { Length: > 0 };
        }

        private static string GetKeyName(PropertyInfo propertyInfo)
        {
            var key = propertyInfo.Name;
            var customAttributes = propertyInfo.GetCustomAttributes(typeof(JsonAsKeyAttribute), true);
            if (customAttributes is { Length: > 0 })
            {
                // Only the first JsonAsKey attribute is used; its Key replaces the property name.
                key = ((JsonAsKeyAttribute)customAttributes[0]).Key;
            }

            return key;
        }

        /// <summary>
        /// The cast unboxes, so the value must be a boxed long like the tick counts written above;
        /// a boxed int throws InvalidCastException.
        /// </summary>
        public static DateTime DecodeDateTime(object value) => new DateTime((long)value);

        public static TimeSpan DecodeTimeSpan(object value) => new TimeSpan((long)value);

        /// <summary>
        /// Convert accepts any boxed numeric type or a numeric string, unlike the direct casts in
        /// the tick decoders.
        /// </summary>
        public static int DecodeInt32(object value) => Convert.ToInt32(value);

        public static long DecodeInt64(object value) => Convert.ToInt64(value);

        public static float DecodeFloat(object value) => Convert.ToSingle(value);

        /// <summary>
        /// Enum values pass straight through. Strings are parsed by member name, ignoring case. Any
        /// other value, such as a long 2, goes through Enum.ToObject to give the member with that
        /// number.
        /// </summary>
        public static object DecodeEnum(Type enumType, object value)
        {
            if (value.GetType().IsEnum)
            {
                return value;
            }

            return value is string ? Enum.Parse(enumType, (string)value, true) : Enum.ToObject(enumType, value);
        }

        public static Dictionary<string, object> ParseFile(string filePath)
        {
            Validation.CheckString(filePath, "filePath");
            // The cast throws when the top-level JSON is not an object.
            var streamReader = File.OpenText(filePath);
            try
            {
                return (Dictionary<string, object>)MiniJSON.Json.Deserialize(streamReader.ReadToEnd());
            }
            finally
            {
                streamReader.Close();
            }
        }

        public static string FormatJson(Dictionary<string, object> jsonData)
        {
            Validation.CheckNotNull(jsonData, "jsonData");
            // Wraps the indented body in braces. For {"a":1} the body is newline + four spaces +
            // "a": 1, so the whole result is {, that line, a newline, } and a final newline.
            return string.Format("{{{1}{0}}}{0}", Environment.NewLine, FormatJson(jsonData, 4));
        }

        /// <summary>
        /// An empty or null key gives no "name": prefix; list elements use this to print bare
        /// values.
        /// </summary>
        private static string GetKeyName(string key)
        {
            var keyName = string.Empty;
            if (!string.IsNullOrEmpty(key))
            {
                keyName = string.Format("\"{0}\": ", key);
            }

            return keyName;
        }

        private static void AppendItem(
            KeyValuePair<string, object> kvp,
            int indentLevel,
            string indent,
            StringBuilder sb)
        {
            // Nested dictionaries are indented 4 more spaces, and the closing brace goes on its
            // own line at the parent's indent.
            if (kvp.Value is IDictionary)
            {
                sb.AppendFormat("{0}{1}{{{2}{3}{0}}}", indent, GetKeyName(kvp.Key),
                    FormatJson(kvp.Value as IDictionary, indentLevel + 4), Environment.NewLine);
            }
            else if (kvp.Value is IList<object>)
            {
                // Only IList<object> is expanded here; other list types fall through to MiniJSON's
                // single-line output. Elements are indented 2 spaces beyond the current level.
                sb.AppendFormat("{0}{1}[", indent, GetKeyName(kvp.Key));
                var list = kvp.Value as IList<object>;
                var i = 0;
                int num = indentLevel + 2;
                var text = new string(' ', num);
                foreach (var kvp2 in list)
                {
                    if (i++ > 0)
                    {
                        sb.Append(',');
                    }

                    sb.AppendLine();
                    AppendItem(new KeyValuePair<string, object>(string.Empty, kvp2), num, text, sb);
                }

                // {1} is the newline and {0} the indent, so the closing bracket sits on its own
                // line at the parent's indent.
                sb.AppendFormat("{1}{0}]", indent, Environment.NewLine);
            }
            else
            {
                // Scalars are written with MiniJSON, so strings come out quoted and escaped.
                sb.AppendFormat("{0}{1}{2}", indent, GetKeyName(kvp.Key), MiniJSON.Json.Serialize(kvp.Value));
            }
        }

        private static string FormatJson(IDictionary jsonData, int indentLevel)
        {
            var stringBuilder = new StringBuilder();
            var text = new string(' ', indentLevel);
            var i = 0;
            foreach (var obj in jsonData.Keys)
            {
                if (i++ > 0)
                {
                    stringBuilder.Append(',');
                }

                stringBuilder.AppendLine();
                // A key that isn't a string becomes null here and so prints without a name.
                AppendItem(new KeyValuePair<string, object>(obj as string, jsonData[obj]), indentLevel, text,
                    stringBuilder);
            }

            return stringBuilder.ToString();
        }
    }
}

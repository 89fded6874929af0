/*
 * Stand-in for the MiniJSON helper that the ad code uses: JSON text to and from Hashtable (objects),
 * ArrayList (arrays), string, double (every number), bool and null, like the classic MiniJSON.
 * A text that is not JSON decodes to null. Parsing and writing are handed on to System.Text.Json.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityCommon.Util
{
    /// <summary>
    /// Decoding walks the parsed JsonDocument element by element into Hashtable and ArrayList
    /// shapes, and encoding walks the value back the other way. Dictionaries become objects with
    /// their keys turned to text, other enumerables become arrays, numeric primitives are written
    /// as doubles, and anything else is written as its ToString text.
    /// </summary>
    public static class MiniJSON
    {
        public static object jsonDecode(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json)) return ToObject(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string jsonEncode(object json)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(writer, json);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var table = new Hashtable();
                    foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = ToObject(p.Value);
                    return table;
                case JsonValueKind.Array:
                    var list = new ArrayList();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        private static void Write(Utf8JsonWriter w, object value)
        {
            if (value == null) w.WriteNullValue();
            else if (value is string || value is char) w.WriteStringValue(value.ToString());
            else if (value is bool b) w.WriteBooleanValue(b);
            else if (value is IDictionary dict)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry entry in dict)
                {
                    w.WritePropertyName(entry.Key.ToString());
                    Write(w, entry.Value);
                }
                w.WriteEndObject();
            }
            else if (value is IEnumerable items)
            {
                w.WriteStartArray();
                foreach (object item in items) Write(w, item);
                w.WriteEndArray();
            }
            else if (value is sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal) w.WriteNumberValue(Convert.ToDouble(value));
            else w.WriteStringValue(value.ToString());
        }
    }

    public static class MiniJsonExtensions
    {
        public static string toJson(this Hashtable obj) { return MiniJSON.jsonEncode(obj); }

        public static Hashtable hashtableFromJson(this string json) { return MiniJSON.jsonDecode(json) as Hashtable; }
    }
}

/*
 * Stand-in for the javax.json API port that the saves use: builders that make JSON objects and
 * arrays, a reader that parses JSON text, and read-only JsonObject, JsonArray and JsonNumber
 * values; toString() gives compact JSON text. Parsing and writing are handed on to
 * System.Text.Json. As in Java, a missing key reads as null for getJsonObject/getJsonArray and
 * throws for getString/getInt/getJsonNumber.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using N = System.Text.Json.Nodes;

namespace javax.json
{
    public abstract class JsonValue
    {
        internal readonly N.JsonNode node_;
        internal JsonValue(N.JsonNode node) { node_ = node; }

        // Like the Java writer, non-ASCII characters stay as they are.
        private static readonly JsonSerializerOptions Text = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public string toString() { return node_.ToJsonString(Text); }
        public override string ToString() { return toString(); }

        internal static N.JsonNode Must(N.JsonNode node, object at)
        {
            return node ?? throw new NullReferenceException("no JSON value at " + at);
        }

        internal static string Str(N.JsonNode node, object at) { return Must(node, at).GetValue<string>(); }
        internal static JsonNumber Num(N.JsonNode node, object at) { return new JsonNumber(Must(node, at).AsValue()); }
        internal static JsonObject Obj(N.JsonNode node) { return node == null ? null : new JsonObject(node.AsObject()); }
        internal static JsonArray Arr(N.JsonNode node) { return node == null ? null : new JsonArray(node.AsArray()); }
    }

    public sealed class JsonNumber : JsonValue
    {
        internal JsonNumber(N.JsonValue node) : base(node) { }

        // Read through the JSON text so that numbers parsed and numbers built behave alike.
        private decimal Value { get { return JsonSerializer.Deserialize<decimal>(node_); } }

        public int intValue() { return (int)Value; }
        public long longValue() { return (long)Value; }
    }

    public sealed class JsonObject : JsonValue
    {
        private N.JsonObject Node { get { return (N.JsonObject)node_; } }
        internal JsonObject(N.JsonObject node) : base(node) { }

        public bool containsKey(string name) { return Node.ContainsKey(name); }
        public string getString(string name) { return Str(Node[name], name); }
        public int getInt(string name) { return getJsonNumber(name).intValue(); }
        public JsonNumber getJsonNumber(string name) { return Num(Node[name], name); }
        public JsonObject getJsonObject(string name) { return Obj(Node[name]); }
        public JsonArray getJsonArray(string name) { return Arr(Node[name]); }
    }

    public sealed class JsonArray : JsonValue
    {
        private N.JsonArray Node { get { return (N.JsonArray)node_; } }
        internal JsonArray(N.JsonArray node) : base(node) { }

        public int size() { return Node.Count; }
        public string getString(int index) { return Str(Node[index], index); }
        public JsonNumber getJsonNumber(int index) { return Num(Node[index], index); }
        public JsonObject getJsonObject(int index) { return Obj(Node[index]); }
        public JsonArray getJsonArray(int index) { return Arr(Node[index]); }
    }

    public class JsonBuilderFactory
    {
        public JsonObjectBuilder createObjectBuilder() { return new JsonObjectBuilder(); }
        public JsonArrayBuilder createArrayBuilder() { return new JsonArrayBuilder(); }
    }

    public sealed class JsonObjectBuilder
    {
        private N.JsonObject node_ = new N.JsonObject();
        internal JsonObjectBuilder() { }

        // Later values replace earlier ones of the same name, as in javax.json.
        public JsonObjectBuilder add(string name, string value) { node_[name] = value; return this; }
        public JsonObjectBuilder add(string name, int value) { node_[name] = value; return this; }
        public JsonObjectBuilder add(string name, long value) { node_[name] = value; return this; }
        public JsonObjectBuilder add(string name, JsonValue value) { node_[name] = value.node_.DeepClone(); return this; }

        /// <summary>Returns the object made so far; the builder starts afresh.</summary>
        public JsonObject build()
        {
            var built = new JsonObject(node_);
            node_ = new N.JsonObject();
            return built;
        }
    }

    public sealed class JsonArrayBuilder
    {
        private N.JsonArray node_ = new N.JsonArray();
        internal JsonArrayBuilder() { }

        public JsonArrayBuilder add(string value) { node_.Add(value); return this; }
        public JsonArrayBuilder add(long value) { node_.Add(value); return this; }
        public JsonArrayBuilder add(JsonValue value) { node_.Add(value.node_.DeepClone()); return this; }

        /// <summary>Returns the array made so far; the builder starts afresh.</summary>
        public JsonArray build()
        {
            var built = new JsonArray(node_);
            node_ = new N.JsonArray();
            return built;
        }
    }

    public sealed class JsonReader
    {
        private readonly string text_;
        private JsonReader(string text) { text_ = text; }

        public static JsonReader createReader(string text) { return new JsonReader(text); }

        /// <summary>Parses the text as one JSON object; throws JsonException when it is not.</summary>
        public JsonObject readObject() { return new JsonObject(Parse() as N.JsonObject ?? throw new JsonException("not a JSON object")); }

        /// <summary>Parses the text as one JSON array; throws JsonException when it is not.</summary>
        public JsonArray readArray() { return new JsonArray(Parse() as N.JsonArray ?? throw new JsonException("not a JSON array")); }

        private N.JsonNode Parse() { return N.JsonNode.Parse(text_); }
    }
}

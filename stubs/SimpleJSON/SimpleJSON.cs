/*
 * Stand-in for the SimpleJSON library, which no registry serves: only the members the SDK calls,
 * written from its callers, with the parsing handed on to System.Text.Json. A missing key and a JSON
 * null both give a node that equals null.
 */
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON {
    public static class JSON {
        public static JSONNode Parse(string aJSON) => new JSONNode(JsonNode.Parse(aJSON));
    }

    public class JSONNode {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly JsonNode node;

        internal JSONNode(JsonNode node) { this.node = node; }

        public JSONNode this[string aKey] =>
            new JSONNode(node is JsonObject obj && obj.TryGetPropertyValue(aKey, out JsonNode child) ? child : null);

        public string Value => node is JsonValue value ? (value.TryGetValue(out string s) ? s : value.ToJsonString()) : "";

        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0;

        public bool AsBool => bool.TryParse(Value, out bool b) && b;

        public override string ToString() => node == null ? "null" : node.ToJsonString(options);

        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;

        public static bool operator ==(JSONNode a, string b) => b == null ? a?.node == null : a?.Value == b;

        public static bool operator !=(JSONNode a, string b) => !(a == b);

        public override bool Equals(object obj) => obj is string s ? this == s : ReferenceEquals(this, obj);

        public override int GetHashCode() => Value.GetHashCode();
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

/// <summary> A node of a parsed JSON document (object, array or leaf value) </summary>
internal class JsonNode
{
    private readonly JsonElement element;

    internal JsonNode(JsonElement element)
    {
        this.element = element;
    }

    public bool IsObject() => this.element.ValueKind == JsonValueKind.Object;

    public bool IsArray() => this.element.ValueKind == JsonValueKind.Array;

    /// <summary> The leaf as text; numbers and literals keep their raw JSON text </summary>
    public string GetString() => this.element.ValueKind == JsonValueKind.String ? this.element.GetString() : this.element.GetRawText();

    public JsonNode GetProperty(string name) => new JsonNode(this.element.GetProperty(name));

    public JsonPropertyEnumerator GetObjectReader() => new JsonPropertyEnumerator(this.element.EnumerateObject());

    public IEnumerable<JsonNode> AsArray()
    {
        foreach (JsonElement item in this.element.EnumerateArray())
        {
            yield return new JsonNode(item);
        }
    }

    public static explicit operator string(JsonNode node) => node?.GetString();

    /// <summary> The raw JSON text of the node </summary>
    public override string ToString() => this.element.GetRawText();

    /// <summary> Enumerates the properties of an object in document order </summary>
    public struct JsonPropertyEnumerator : IEnumerator<KeyValuePair<string, JsonNode>>
    {
        private JsonElement.ObjectEnumerator inner;

        internal JsonPropertyEnumerator(JsonElement.ObjectEnumerator inner)
        {
            this.inner = inner;
        }

        public KeyValuePair<string, JsonNode> Current => new KeyValuePair<string, JsonNode>(this.inner.Current.Name, new JsonNode(this.inner.Current.Value));

        object IEnumerator.Current => this.Current;

        public bool MoveNext() => this.inner.MoveNext();

        public void Reset() => this.inner.Reset();

        public void Dispose() => this.inner.Dispose();
    }
}

using System.Text.Json;

/// <summary> Parses JSON text into a <see cref="JsonNode"/> </summary>
internal static class ResultParser
{
    public static JsonNode Parse(string json)
    {
        using (JsonDocument document = JsonDocument.Parse(json))
        {
            return new JsonNode(document.RootElement.Clone());
        }
    }
}

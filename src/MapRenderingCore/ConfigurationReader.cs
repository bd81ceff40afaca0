using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary> A simple JSON loader that flattens nested categories into backslash-separated keys </summary>
internal static class ConfigurationReader
{
    public static ConfigurationStore LoadFromStream(Stream stream)
    {
        using (var arrayStream = new StreamReader(stream ?? throw new ArgumentNullException(nameof(stream))))
        {
            // Disposing the reader also disposes the caller's stream, so the stream cannot be
            // reused after loading.
            return Parse(arrayStream.ReadToEnd());
        }
    }

    public static ConfigurationStore Parse(string json)
    {
        if (json == null)
        {
            throw new ArgumentNullException(nameof(json));
        }

        var templateReplacement = new ConfigurationStore();

        // This is a queue so we can keep moving things OVER and appending into the current key hierarchy tier'
        var jsonItemsToProcess = new Queue<Tuple<string, JsonNode>>();

        // Setup N+1 by decoding the entry points and then appending them to queue
        JsonNode.JsonPropertyEnumerator objectReader = ResultParser.Parse(json).GetObjectReader();
        // Top-level properties are queued first, so keys are processed one nesting tier at a time,
        // with each object's properties kept in source order.
        while (objectReader.MoveNext())
        {
            KeyValuePair<string, JsonNode> current = objectReader.Current;
            ValidateKeyName(current);
            jsonItemsToProcess.Enqueue(new Tuple<string, JsonNode>(current.Key, current.Value));
        }

        while (jsonItemsToProcess.Any())
        {
            Tuple<string, JsonNode> currentJsonItem = jsonItemsToProcess.Dequeue();

            if (currentJsonItem.Item2.IsObject())
            {
                // Found an object so it has properties inside of it ... append them in order of entry
                objectReader = currentJsonItem.Item2.GetObjectReader();
                while (objectReader.MoveNext())
                {
                    KeyValuePair<string, JsonNode> current = objectReader.Current;
                    ValidateKeyName(current);
                    // Nested names are joined with a backslash, so "a": { "b": "x" } is stored as
                    // "a\b" = "x". Because names containing a backslash are rejected, a flattened
                    // key maps back to a single path.
                    jsonItemsToProcess.Enqueue(new Tuple<string, JsonNode>((currentJsonItem.Item1 + "\\" + current.Key), current.Value));
                }

                continue;
            }

            if (currentJsonItem.Item2.IsArray())
            {
                // An array anywhere fails the whole parse, and no partial store is returned.
                throw new ConfigurationException("Configuration loader does not support arrays.");
            }

            // Set overwrites, so if a flattened key repeats, the value dequeued last is kept.
            templateReplacement.Set(currentJsonItem.Item1, currentJsonItem.Item2.GetString());
        }

        return templateReplacement;
    }

    private static void ValidateKeyName(KeyValuePair<string, JsonNode> current)
    {
        // Whitespace-only names are rejected as well as empty ones.
        if (string.IsNullOrWhiteSpace(current.Key))
        {
            throw new ConfigurationException("Configuration provider cannot be blank (empty string).");
        }

        if (current.Key.Contains("\\"))
        {
            throw new ConfigurationException("Configuration provider contains backslash.");
        }
    }
}

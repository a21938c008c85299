/*
 * Navigates JSON Pointer paths over mutable JsonNode trees and read-only JsonElement values, so
 * values can be replaced or looked up. Each method takes the text after the leading slash, splits
 * it on "/", decodes each segment, then steps into object properties by name or array items by
 * index. Append builds the escaped pointers that these methods later decode.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MailClient.AI.Prompting;

internal static class JsonPointers
{
    public static bool TryReplace(JsonNode root, string pointer, JsonNode replacement)
    {
        // The pointers "" and "/" are both rejected, so the root itself cannot be replaced.
        if (!pointer.StartsWith("/", StringComparison.Ordinal) || pointer.Length == 1)
        {
            return false;
        }

        var segments = pointer[1..].Split('/');
        var current = root;
        // Walks only to the parent of the last segment; that segment is then used as the key or
        // index to overwrite.
        for (var i = 0; i < segments.Length - 1; i++)
        {
            var segment = Decode(segments[i]);
            current = current switch
            {
                JsonObject obj when obj.TryGetPropertyValue(segment, out var next) => next,
                JsonArray array when TryGetArrayIndex(segment, array.Count, out var index) => array[index],
                _ => null
            };
            if (current is null)
            {
                return false;
            }
        }

        var replaceSegment = Decode(segments[^1]);
        switch (current)
        {
            // Only existing keys and in-bounds indexes are replaced, so no new property is added
            // and nothing is appended to an array.
            case JsonObject obj when obj.ContainsKey(replaceSegment):
                obj[replaceSegment] = replacement;
                return true;
            case JsonArray array when TryGetArrayIndex(replaceSegment, array.Count, out var replaceIndex):
                array[replaceIndex] = replacement;
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Unlike TryReplace, the pointer "/" is walked here as a lookup of the empty-string key.
    /// </summary>
    public static bool TryResolve(JsonNode root, string pointer, out JsonNode? value)
    {
        value = root;
        if (!pointer.StartsWith("/", StringComparison.Ordinal))
        {
            value = null;
            return false;
        }

        var segments = pointer[1..].Split('/');
        for (var i = 0; i < segments.Length; i++)
        {
            var segment = Decode(segments[i]);
            value = value switch
            {
                JsonObject obj when obj.TryGetPropertyValue(segment, out var next) => next,
                JsonArray array when TryGetArrayIndex(segment, array.Count, out var index) => array[index],
                _ => null
            };
            if (value is null)
            {
                // A null result means either a missing key or a JSON null value, and the two
                // cannot be told apart. On the last segment this still counts as success. For
                // "/a/b", a missing "b" returns true with value null, but a missing "a" returns
                // false.
                return i == segments.Length - 1;
            }
        }

        return true;
    }

    /// <summary>
    /// A malformed pointer throws here, while a well-formed path that does not exist returns null.
    /// </summary>
    public static JsonElement? Resolve(JsonElement root, string pointer)
    {
        if (!pointer.StartsWith("/", StringComparison.Ordinal))
        {
            throw new InvalidDataException($"Selector path '{pointer}' is not a JSON Pointer.");
        }

        var current = root;
        foreach (var encodedSegment in pointer[1..].Split('/'))
        {
            var segment = Decode(encodedSegment);
            if (current.ValueKind == JsonValueKind.Object && current.TryGetProperty(segment, out var child))
            {
                current = child;
                continue;
            }

            if (current.ValueKind == JsonValueKind.Array &&
                int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out var index) &&
                index >= 0 && index < current.GetArrayLength())
            {
                current = current[index];
                continue;
            }

            return null;
        }

        // Cloning lets the result outlive the JsonDocument that owns root.
        return current.Clone();
    }

    /// <summary>
    /// The element is returned without cloning, so it stays tied to root's document.
    /// </summary>
    public static bool TryResolve(JsonElement root, string pointer, out JsonElement value)
    {
        value = default;
        if (!pointer.StartsWith("/", StringComparison.Ordinal))
        {
            return false;
        }

        var current = root;
        foreach (var encodedSegment in pointer[1..].Split('/'))
        {
            var segment = Decode(encodedSegment);
            if (current.ValueKind == JsonValueKind.Object && current.TryGetProperty(segment, out var child))
            {
                current = child;
                continue;
            }
            if (current.ValueKind == JsonValueKind.Array && TryGetArrayIndex(segment, current.GetArrayLength(), out var index))
            {
                current = current[index];
                continue;
            }
            return false;
        }

        value = current;
        return true;
    }

    public static string Append(string path, string segment) =>
        $"{path}/{segment.Replace("~", "~0").Replace("/", "~1")}";

    private static string Decode(string segment) =>
        segment.Replace("~1", "/").Replace("~0", "~");

    private static bool TryGetArrayIndex(string segment, int count, out int index) =>
        int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index >= 0 && index < count;
}

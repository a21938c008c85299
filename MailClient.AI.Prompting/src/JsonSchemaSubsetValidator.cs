/*
 * Checks a JSON instance against a subset of JSON Schema and collects every failure as a display
 * path plus a message, without stopping at the first one. Validate walks the schema keywords in a
 * fixed order. It then descends into objects, arrays and strings, carrying the root schema so that
 * "$ref" can be resolved at any depth. Combinators and "contains" test candidates through IsValid,
 * which validates into its own list, so errors from trial matches never reach the caller.
 * Unsupported "$ref" forms and unknown type names throw InvalidDataException rather than adding an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace MailClient.AI.Prompting;

internal static class JsonSchemaSubsetValidator
{
    /// <summary>
    /// The schema passed in serves as both the starting schema and the root for "$ref" lookups. An
    /// empty path is shown as "/input".
    /// </summary>
    public static void Validate(
        JsonElement instance,
        JsonElement schema,
        ICollection<(string Path, string Message)> errors)
        => Validate(instance, schema, schema, string.Empty, errors);

    private static void Validate(
        JsonElement instance,
        JsonElement schema,
        JsonElement rootSchema,
        string path,
        ICollection<(string Path, string Message)> errors)
    {
        // A "$ref" replaces the whole schema node, so any keywords beside it in the same node are
        // never checked.
        if (schema.TryGetProperty("$ref", out var reference))
        {
            var target = ResolveSchemaReference(rootSchema, reference.GetString());
            Validate(instance, target, rootSchema, path, errors);
            return;
        }
        // Each allOf part adds its errors straight into the shared list, and checking then carries
        // on with the remaining keywords.
        if (schema.TryGetProperty("allOf", out var allOf))
        {
            foreach (var part in allOf.EnumerateArray())
                Validate(instance, part, rootSchema, path, errors);
        }

        // Zero matches or two or more matches both fail. A failure here returns early, so type,
        // const, enum and child checks are skipped for this node.
        if (schema.TryGetProperty("oneOf", out var oneOf) &&
            oneOf.EnumerateArray().Count(candidate => IsValid(instance, candidate, rootSchema)) != 1)
        {
            errors.Add((DisplayPath(path), "The value must match exactly one allowed schema."));
            return;
        }

        if (schema.TryGetProperty("anyOf", out var anyOf) &&
            !anyOf.EnumerateArray().Any(candidate => IsValid(instance, candidate, rootSchema)))
        {
            errors.Add((DisplayPath(path), "The value does not match any allowed schema."));
            return;
        }

        // A type mismatch stops this node, which avoids piling structural errors onto a value of
        // the wrong kind.
        if (schema.TryGetProperty("type", out var type) && !MatchesType(instance, type))
        {
            errors.Add((DisplayPath(path), "Expected " + DescribeTypes(type) + "."));
            return;
        }

        // Unlike the earlier keywords, const and enum failures do not return, so both can be
        // reported along with nested errors.
        if (schema.TryGetProperty("const", out var constant) &&
            !JsonElementValueComparer.AreEqual(instance, constant))
        {
            errors.Add((DisplayPath(path), "The value must equal " + constant.GetRawText() + "."));
        }

        if (schema.TryGetProperty("enum", out var enumValues) &&
            !enumValues.EnumerateArray().Any(value => JsonElementValueComparer.AreEqual(instance, value)))
        {
            errors.Add((DisplayPath(path), "The value is not one of the allowed values."));
        }

        // Numbers, booleans and null get no checks beyond type, const and enum.
        switch (instance.ValueKind)
        {
            case JsonValueKind.Object:
                ValidateObject(instance, schema, rootSchema, path, errors);
                break;
            case JsonValueKind.Array:
                ValidateArray(instance, schema, rootSchema, path, errors);
                break;
            case JsonValueKind.String:
                ValidateString(instance.GetString()!, schema, path, errors);
                break;
        }
    }

    private static void ValidateObject(
        JsonElement instance,
        JsonElement schema,
        JsonElement rootSchema,
        string path,
        ICollection<(string Path, string Message)> errors)
    {
        // A missing "properties" yields a default element whose kind is Undefined. The later loop
        // checks for Object before calling TryGetProperty on it.
        var properties = schema.TryGetProperty("properties", out var value)
            ? value
            : default;
        // Each missing required name gets its own error at that child's path.
        if (schema.TryGetProperty("required", out var required))
        {
            foreach (var property in required.EnumerateArray().Select(value => value.GetString()!))
            {
                if (!instance.TryGetProperty(property, out _))
                {
                    errors.Add((DisplayPath(JsonPointers.Append(path, property)), "The property is required."));
                }
            }
        }

        foreach (var child in instance.EnumerateObject())
        {
            if (
                properties.ValueKind == JsonValueKind.Object &&
                properties.TryGetProperty(child.Name, out var childSchema))
            {
                Validate(
                    child.Value,
                    childSchema,
                    rootSchema,
                    JsonPointers.Append(path, child.Name),
                    errors);
            }
            else if (schema.TryGetProperty("additionalProperties", out var additional) &&
                additional.ValueKind == JsonValueKind.False)
            {
                errors.Add((
                    DisplayPath(JsonPointers.Append(path, child.Name)),
                    "The property is not allowed."));
            }
        }
    }

    private static void ValidateArray(
        JsonElement instance,
        JsonElement schema,
        JsonElement rootSchema,
        string path,
        ICollection<(string Path, string Message)> errors)
    {
        var count = instance.GetArrayLength();
        if (schema.TryGetProperty("minItems", out var minItems) && count < minItems.GetInt32())
            errors.Add((DisplayPath(path), $"The array must contain at least {minItems.GetInt32()} items."));
        if (schema.TryGetProperty("maxItems", out var maxItems) && count > maxItems.GetInt32())
            errors.Add((DisplayPath(path), $"The array must contain at most {maxItems.GetInt32()} items."));

        // One "items" schema applies to every element, and the path for each element uses its
        // zero-based index as invariant text.
        if (schema.TryGetProperty("items", out var items))
        {
            var index = 0;
            foreach (var element in instance.EnumerateArray())
            {
                Validate(element, items, rootSchema, JsonPointers.Append(path, index.ToString(CultureInfo.InvariantCulture)), errors);
                index++;
            }
        }

        if (schema.TryGetProperty("contains", out var contains) &&
            !instance.EnumerateArray().Any(item => IsValid(item, contains, rootSchema)))
        {
            errors.Add((DisplayPath(path), "The array must contain an item matching the required schema."));
        }
    }

    private static void ValidateString(
        string value,
        JsonElement schema,
        string path,
        ICollection<(string Path, string Message)> errors)
    {
        // Length counts Unicode scalar values, so an emoji made of a surrogate pair counts as 1
        // rather than 2.
        var length = value.EnumerateRunes().Count();
        if (schema.TryGetProperty("minLength", out var minLength) && length < minLength.GetInt32())
            errors.Add((DisplayPath(path), $"The string must contain at least {minLength.GetInt32()} characters."));
        if (schema.TryGetProperty("maxLength", out var maxLength) && length > maxLength.GetInt32())
            errors.Add((DisplayPath(path), $"The string must contain at most {maxLength.GetInt32()} characters."));
        // The pattern is not anchored here, so a match anywhere in the string passes unless the
        // pattern itself uses ^ and $.
        if (schema.TryGetProperty("pattern", out var pattern) &&
            !Regex.IsMatch(value, pattern.GetString()!, RegexOptions.CultureInvariant))
        {
            errors.Add((DisplayPath(path), "The string does not match the required pattern."));
        }

        if (!schema.TryGetProperty("format", out var format))
            return;
        // A date must be exactly four-digit year, two-digit month and two-digit day with an
        // existing calendar day. Unknown format names always pass.
        var valid = format.GetString() switch
        {
            "date" => DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _),
            "email" => IsEmail(value),
            _ => true
        };
        if (!valid)
            errors.Add((DisplayPath(path), "The string is not a valid " + format.GetString() + "."));
    }

    private static bool IsEmail(string value)
    {
        try
        {
            return new MailAddress(value).Address == value;
        }
        catch (FormatException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private static bool IsValid(JsonElement instance, JsonElement schema, JsonElement rootSchema)
    {
        // This uses a fresh list so that trial validation for oneOf, anyOf and contains leaves the
        // caller's errors untouched.
        var errors = new List<(string Path, string Message)>();
        Validate(instance, schema, rootSchema, string.Empty, errors);
        return errors.Count == 0;
    }

    private static JsonElement ResolveSchemaReference(JsonElement rootSchema, string? reference)
    {
        // Only pointers into the root schema that start with "#/" are accepted. For example,
        // "#/$defs/address" walks root, then "$defs", then "address".
        if (!reference!.StartsWith("#/", StringComparison.Ordinal))
            throw new InvalidDataException("Only local JSON Schema references are supported: '" + reference + "'.");
        var current = rootSchema;
        foreach (var rawSegment in reference[2..].Split('/'))
        {
            // "~1" is unescaped before "~0", so "~01" becomes "~1" and not "/".
            var segment = rawSegment.Replace("~1", "/").Replace("~0", "~");
            // Segments can only descend through objects, so a reference that passes through an
            // array does not resolve and throws.
            if (current.ValueKind != JsonValueKind.Object || !current.TryGetProperty(segment, out current))
                throw new InvalidDataException("JSON Schema reference does not resolve: '" + reference + "'.");
        }
        return current;
    }

    /// <summary>
    /// A type array such as ["string","null"] passes if any one listed name matches.
    /// </summary>
    private static bool MatchesType(JsonElement instance, JsonElement schemaType)
        => schemaType.ValueKind == JsonValueKind.Array
            ? schemaType.EnumerateArray().Any(type => MatchesType(instance, type.GetString()!))
            : MatchesType(instance, schemaType.GetString()!);

    private static bool MatchesType(JsonElement instance, string schemaType)
        => schemaType switch
        {
            "object" => instance.ValueKind == JsonValueKind.Object,
            "array" => instance.ValueKind == JsonValueKind.Array,
            "string" => instance.ValueKind == JsonValueKind.String,
            "boolean" => instance.ValueKind is JsonValueKind.True or JsonValueKind.False,
            "null" => instance.ValueKind == JsonValueKind.Null,
            "integer" => instance.ValueKind == JsonValueKind.Number && instance.TryGetInt64(out _),
            "number" => instance.ValueKind == JsonValueKind.Number,
            _ => throw new InvalidDataException("Unsupported JSON Schema type '" + schemaType + "'.")
        };

    /// <summary>
    /// For ["string","null"] this gives "string or null", and the message becomes "Expected string
    /// or null."
    /// </summary>
    private static string DescribeTypes(JsonElement type)
        => type.ValueKind == JsonValueKind.Array
            ? string.Join(" or ", type.EnumerateArray().Select(item => item.GetString()))
            : type.GetString()!;

    /// <summary>
    /// For example, "" becomes "/input" and "/name" becomes "/input/name".
    /// </summary>
    private static string DisplayPath(string path)
        => string.IsNullOrEmpty(path) ? "/input" : "/input" + path;
}

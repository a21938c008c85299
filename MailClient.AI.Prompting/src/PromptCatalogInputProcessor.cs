/*
 * Prepares a prompt input JSON object against its input schema in two passes. First it fills
 * schema properties marked as executor-populated from derivations over other input values. Then,
 * when the schema has an x-preprocessing block, it replaces a source array of strings with
 * shortened excerpts sized to a combined character budget. Process checks the raw source array
 * against item and character limits first, so oversized input fails before any derivation runs.
 * Both passes round-trip through mutable JsonNode trees and return a cloned JsonElement. Limit
 * breaches and inconsistent values raise validation errors that carry a JSON pointer, while
 * malformed schema definitions raise InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MailClient.AI.Prompting;

/// <summary>
/// The TimeProvider is used only to evaluate the current_local_date derivation.
/// </summary>
internal sealed class PromptCatalogInputProcessor(TimeProvider timeProvider)
{
    /// <summary>
    /// Order matters: the settings are parsed, then the raw input's bounds are checked, then
    /// derived values are filled, and only then are excerpts built. Without an x-preprocessing
    /// block, only the derived-value pass runs.
    /// </summary>
    public JsonElement Process(JsonElement input, JsonElement schema)
    {
        PreprocessingSettings? settings = schema.TryGetProperty("x-preprocessing", out JsonElement definition)
            ? PreprocessingSettings.Parse(definition)
            : null;
        if (settings is not null)
            EnsureSourceBounds(input, settings);

        return ApplyPreprocessing(ApplyDerivedValues(input, schema), settings);
    }

    private static JsonElement ApplyPreprocessing(JsonElement input, PreprocessingSettings? settings)
    {
        if (settings is null)
            return input;

        // Input whose root is not an object passes through unchanged.
        if (JsonNode.Parse(input.GetRawText()) is not JsonObject preprocessedInput)
            return input;

        // A source pointer that does not resolve to an array leaves the input as it is rather than
        // failing.
        if (!JsonPointers.TryResolve(preprocessedInput, settings.Source, out JsonNode? sourceNode) ||
            sourceNode is not JsonArray sourceArray)
            return input;
        // The limit is checked again here because this runs on the document after derivation, not
        // on the input EnsureSourceBounds saw.
        if (sourceArray.Count > settings.MaximumSourceItems)
            throw SourceItemLimitExceeded(settings);
        // A false result means a non-string item, or a null item when nulls are not removed; the
        // whole input is then returned without excerpts.
        if (!TryReadSourceItems(sourceArray, settings, out List<string>? sourceItems))
            return input;

        JsonArray excerpts = CreateExcerpts(
            sourceItems.Take(settings.MaximumSourceItems).ToArray(), settings);
        if (!JsonPointers.TryReplace(preprocessedInput, settings.Source, excerpts))
            return input;

        using JsonDocument updatedDocument =
            JsonDocument.Parse(preprocessedInput.ToJsonString());
        // Cloning keeps the element valid after the using block disposes the document it was
        // parsed from.
        return updatedDocument.RootElement.Clone();
    }

    /// <summary>
    /// Fails fast on the caller's original input. Non-string items are skipped here and do not
    /// count toward the character totals, but they still advance the index so error pointers name
    /// the real array position.
    /// </summary>
    private static void EnsureSourceBounds(JsonElement input, PreprocessingSettings settings)
    {
        if (!JsonPointers.TryResolve(input, settings.Source, out JsonElement sourceNode) ||
            sourceNode.ValueKind != JsonValueKind.Array)
            return;
        if (sourceNode.GetArrayLength() > settings.MaximumSourceItems)
            throw SourceItemLimitExceeded(settings);

        // Stored as a long so that adding many long strings cannot overflow before the total limit
        // is compared.
        long totalSourceCharacters = 0;
        int index = 0;
        foreach (JsonElement item in sourceNode.EnumerateArray())
        {
            if (item.ValueKind == JsonValueKind.String)
            {
                string value = item.GetString()!;
                if (value.Length > settings.MaximumSourceCharactersPerEmail)
                    throw SourceEmailCharacterLimitExceeded(settings, index);
                totalSourceCharacters += value.Length;
                if (totalSourceCharacters > settings.MaximumTotalSourceCharacters)
                    throw PromptCatalogValidation.Error(
                        settings.Source,
                        $"The source strings must contain at most {settings.MaximumTotalSourceCharacters} characters in total.");
            }
            index++;
        }
    }

    private static PromptCatalogValidationException SourceItemLimitExceeded(
        PreprocessingSettings settings) =>
        PromptCatalogValidation.Error(
            settings.Source,
            $"The source array must contain at most {settings.MaximumSourceItems} items.");

    private static PromptCatalogValidationException SourceEmailCharacterLimitExceeded(
        PreprocessingSettings settings,
        int index) =>
        PromptCatalogValidation.Error(
            JsonPointers.Append(
                settings.Source,
                index.ToString(CultureInfo.InvariantCulture)),
            $"Each source string must contain at most {settings.MaximumSourceCharactersPerEmail} characters.");

    /// <summary>
    /// Works on a mutable copy so derived properties can be written in place, then re-parses it
    /// into an independent element. Input whose root is not an object is returned as is.
    /// </summary>
    private JsonElement ApplyDerivedValues(JsonElement input, JsonElement schema)
    {
        if (JsonNode.Parse(input.GetRawText()) is not JsonObject instance)
            return input;

        PopulateDerivedProperties(instance, schema, instance, string.Empty);
        using JsonDocument document = JsonDocument.Parse(instance.ToJsonString());
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Collects the strings that will be excerpted, applying trimming and blank or null removal.
    /// Limits are checked on each untrimmed string, so trimming cannot bring an oversized string
    /// under a limit.
    /// </summary>
    private static bool TryReadSourceItems(
        JsonArray sourceArray,
        PreprocessingSettings settings,
        out List<string> sourceItems)
    {
        sourceItems = new List<string>(
            Math.Min(sourceArray.Count, settings.MaximumSourceItems));
        // The caller has already thrown on this case; the check keeps the method correct on its
        // own.
        if (sourceArray.Count > settings.MaximumSourceItems)
            return false;
        long totalSourceCharacters = 0;
        int index = 0;

        foreach (JsonNode? item in sourceArray)
        {
            if (item is null)
            {
                if (!settings.RemoveNullItems)
                    return false;
                // A skipped null still takes up an index, so later error pointers match the
                // original positions.
                index++;
                continue;
            }
            if (item is not JsonValue value ||
                !value.TryGetValue(out string? candidate))
            {
                return false;
            }
            if (candidate.Length > settings.MaximumSourceCharactersPerEmail)
                throw SourceEmailCharacterLimitExceeded(settings, index);
            totalSourceCharacters += candidate.Length;
            if (totalSourceCharacters > settings.MaximumTotalSourceCharacters)
                throw PromptCatalogValidation.Error(
                    settings.Source,
                    $"The source strings must contain at most {settings.MaximumTotalSourceCharacters} characters in total.");
            // Trimming happens before the blank test, so a string of only spaces becomes empty and
            // is dropped when RemoveBlankItems is set.
            if (settings.TrimItems)
                candidate = candidate.Trim();
            if (!settings.RemoveBlankItems || !string.IsNullOrWhiteSpace(candidate))
                sourceItems.Add(candidate);
            index++;
        }
        return true;
    }

    /// <summary>
    /// Picks as many leading items as can fit at MinimumExcerptCharacters, then finds one shared
    /// excerpt length, the largest that keeps the serialized array within budget. A lone item that
    /// cannot fit even at the minimum gives an empty array.
    /// </summary>
    private static JsonArray CreateExcerpts(
        IReadOnlyList<string> sourceItems,
        PreprocessingSettings settings)
    {
        string[] selectedItems =
            sourceItems.Take(settings.MaximumSourceItems).ToArray();
        if (selectedItems.Length == 0)
            return [];
        while (selectedItems.Length > 1 && !FitsSerializedBudget(
            selectedItems, settings, settings.MinimumExcerptCharacters))
        {
            // Drop the newest messages until the rest fit at the configured lower limit.
            Array.Resize(ref selectedItems, selectedItems.Length - 1);
        }
        if (!FitsSerializedBudget(
            selectedItems, settings, settings.MinimumExcerptCharacters))
        {
            return [];
        }

        // Gives an even-share estimate as an upper bound for the search. For example, with a 1000
        // character budget, a 100 character prefix, 3 items and an overhead of 10, (1000 - 100) /
        // 3 - 10 = 290. It is never below the minimum.
        int boundedExcerptLength = Math.Max(
            settings.MinimumExcerptCharacters,
            (settings.MaximumCombinedCharacters - settings.FixedPrefix.Length)
                / selectedItems.Length - settings.PerItemOverhead);
        // If the per-email cap is below the minimum, the search that follows has no room and the
        // minimum is used.
        int maximumExcerptLength = Math.Min(
            settings.MaximumExcerptCharactersPerEmail,
            boundedExcerptLength);
        int excerptLength = FindSerializedExcerptLength(
            selectedItems, settings, maximumExcerptLength);
        JsonArray excerpts = new();
        foreach (string sourceItem in selectedItems)
        {
            excerpts.Add(CreateExcerpt(
                sourceItem,
                excerptLength,
                settings.ExcerptSeparator));
        }
        return excerpts;
    }

    /// <summary>
    /// Runs an upward-biased binary search for the largest length between the minimum and
    /// maximumExcerptLength whose excerpts still fit. This relies on longer excerpts never
    /// serializing shorter.
    /// </summary>
    private static int FindSerializedExcerptLength(
        IReadOnlyList<string> sourceItems,
        PreprocessingSettings settings,
        int maximumExcerptLength)
    {
        int minimumExcerptLength = settings.MinimumExcerptCharacters;
        if (!FitsSerializedBudget(
            sourceItems, settings, minimumExcerptLength))
        {
            return minimumExcerptLength;
        }

        int bestExcerptLength = minimumExcerptLength;
        int searchMaximum = maximumExcerptLength;
        while (bestExcerptLength < searchMaximum)
        {
            // Rounding up keeps the loop moving. For example, with best 50 and max 290 the
            // candidate is 50 + 241 / 2 = 170; a fit raises best to 170, a miss lowers max to 169.
            int candidate = bestExcerptLength
                + (searchMaximum - bestExcerptLength + 1) / 2;
            if (FitsSerializedBudget(sourceItems, settings, candidate))
                bestExcerptLength = candidate;
            else
                searchMaximum = candidate - 1;
        }
        return bestExcerptLength;
    }

    /// <summary>
    /// Measures the real JSON text of the excerpt array, so quotes, commas, brackets and any escape
    /// sequences the serializer emits all count against MaximumCombinedCharacters, together with
    /// the fixed prefix and a per-item overhead.
    /// </summary>
    private static bool FitsSerializedBudget(
        IReadOnlyList<string> sourceItems,
        PreprocessingSettings settings,
        int excerptLength)
    {
        JsonArray excerpts = new();
        foreach (string sourceItem in sourceItems)
        {
            excerpts.Add(CreateExcerpt(
                sourceItem,
                excerptLength,
                settings.ExcerptSeparator));
        }
        int serializedLength = excerpts.ToJsonString().Length;

        // Serialized length captures both the array delimiters and per-item quotes.
        return settings.FixedPrefix.Length
            + settings.PerItemOverhead * sourceItems.Count
            + serializedLength <= settings.MaximumCombinedCharacters;
    }

    /// <summary>
    /// Walks the schema's properties alongside the matching instance object. Each derivation is
    /// evaluated against the whole root, which is changed in place, so a property derived earlier
    /// in the walk can be the source of a later one. The order of properties in the schema
    /// therefore matters.
    /// </summary>
    private void PopulateDerivedProperties(
        JsonObject instance,
        JsonElement schema,
        JsonObject root,
        string path)
    {
        if (!schema.TryGetProperty("properties", out JsonElement properties) ||
            properties.ValueKind != JsonValueKind.Object)
            return;

        foreach (JsonProperty property in properties.EnumerateObject())
        {
            string propertyPath = JsonPointers.Append(path, property.Name);
            if (IsExecutorDerivedProperty(property.Value))
            {
                JsonNode? derivedValue = EvaluateDerivedValue(root, property.Value);
                // A value the caller already supplied, even a JSON null, must match the derived
                // value exactly; otherwise the input is rejected rather than silently overwritten.
                if (instance.TryGetPropertyValue(property.Name, out JsonNode? existingValue) &&
                    !JsonNode.DeepEquals(existingValue, derivedValue))
                {
                    throw PromptCatalogValidation.Error(
                        "/input" + propertyPath,
                        "The executor-populated value is inconsistent with its declared derivation.");
                }
                instance[property.Name] = derivedValue;
            }

            // Recursion happens only where the instance actually holds an object, and it uses that
            // property's own schema so nested derived properties are found.
            if (instance[property.Name] is JsonObject childInstance)
                PopulateDerivedProperties(childInstance, property.Value, root, propertyPath);
        }
    }

    /// <summary>
    /// Validates the x-derived-from definition and computes the value. The source pointer must
    /// resolve even for current_local_date, which does not read it.
    /// </summary>
    private JsonNode? EvaluateDerivedValue(JsonObject root, JsonElement schema)
    {
        if (!schema.TryGetProperty("x-derived-from", out JsonElement derivation) ||
            derivation.ValueKind != JsonValueKind.Object ||
            !derivation.TryGetProperty("source", out JsonElement sourcePointer) ||
            sourcePointer.ValueKind != JsonValueKind.String ||
            !derivation.TryGetProperty("operation", out JsonElement operation) ||
            operation.ValueKind != JsonValueKind.String)
        {
            throw new InvalidDataException(
                "Executor-populated input property has an invalid x-derived-from definition.");
        }

        if (!JsonPointers.TryResolve(root, sourcePointer.GetString()!, out JsonNode? source))
        {
            // A missing source is treated as an absent array, so this operation yields false
            // instead of failing.
            if (operation.GetString() == "non_null_non_empty_array")
                return JsonValue.Create(false);
            throw PromptCatalogValidation.Error(
                "/input",
                "The input is missing a value required to derive an executor-populated property.");
        }

        // current_local_date gives the local date as four-digit year, month and day.
        // invariant_weekday_from_date gives the invariant-culture day name of the source date.
        return operation.GetString() switch
        {
            "non_null_non_empty_array" => JsonValue.Create(
                source is JsonArray sourceArray && sourceArray.Count > 0),
            "current_local_date" => JsonValue.Create(
                timeProvider.GetLocalNow().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
            "invariant_weekday_from_date" => EvaluateInvariantWeekday(source),
            _ => throw new InvalidDataException(
                "Executor-populated input property has an unsupported derivation operation.")
        };
    }

    private static JsonNode EvaluateInvariantWeekday(JsonNode? sourceNode)
    {
        // Only a string in exact yyyy-MM-dd form is accepted; any other value, including a JSON
        // number, fails. The error pointer is fixed and does not depend on where the source
        // pointer pointed.
        if (sourceNode is not JsonValue value ||
            !value.TryGetValue(out string? date) ||
            !DateTime.TryParseExact(
                date,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out DateTime parsedDate))
        {
            throw PromptCatalogValidation.Error(
                "/input/parameters/reference_date",
                "The reference date must be a valid date before its weekday can be derived.");
        }

        return JsonValue.Create(parsedDate.ToString("dddd", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Both markers are required. The shape of x-derived-from is only checked later, in
    /// EvaluateDerivedValue.
    /// </summary>
    private static bool IsExecutorDerivedProperty(JsonElement schema) =>
        schema.TryGetProperty("x-populated-by", out JsonElement owner) &&
        owner.ValueKind == JsonValueKind.String &&
        string.Equals(owner.GetString(), "executor", StringComparison.Ordinal) &&
        schema.TryGetProperty("x-derived-from", out _);

    /// <summary>
    /// Holds the parsed x-preprocessing block. MaximumSourceItems is read from the
    /// maximum_source_emails key.
    /// </summary>
    private sealed record PreprocessingSettings(
        string Source,
        bool TrimItems,
        bool RemoveBlankItems,
        bool RemoveNullItems,
        int MaximumSourceItems,
        int MaximumSourceCharactersPerEmail,
        int MaximumTotalSourceCharacters,
        int MaximumCombinedCharacters,
        int MaximumExcerptCharactersPerEmail,
        string FixedPrefix,
        int PerItemOverhead,
        int MinimumExcerptCharacters,
        string ExcerptSeparator)
    {
        /// <summary>
        /// Every field is required. Counts and limits must be positive, except per_item_overhead,
        /// which may be zero. The strategy is checked after the other fields, so a missing field is
        /// reported before a wrong strategy.
        /// </summary>
        public static PreprocessingSettings Parse(JsonElement definition)
        {
            if (definition.ValueKind != JsonValueKind.Object)
                throw InvalidDefinition("the value must be an object");

            // The excerpt algorithm is deliberately tied to the schema-driven strategy name.
            PreprocessingSettings settings = new(
                GetRequiredString(definition, "source"),
                GetRequiredBoolean(definition, "trim_items"),
                GetRequiredBoolean(definition, "remove_blank_items"),
                GetRequiredBoolean(definition, "remove_null_items"),
                GetRequiredPositiveInteger(definition, "maximum_source_emails"),
                GetRequiredPositiveInteger(definition, "maximum_source_characters_per_email"),
                GetRequiredPositiveInteger(definition, "maximum_total_source_characters"),
                GetRequiredPositiveInteger(definition, "maximum_combined_characters"),
                GetRequiredPositiveInteger(definition, "maximum_excerpt_characters_per_email"),
                GetRequiredString(definition, "fixed_prefix"),
                GetRequiredNonNegativeInteger(definition, "per_item_overhead"),
                GetRequiredPositiveInteger(definition, "minimum_excerpt_characters"),
                GetRequiredString(definition, "excerpt_separator"));
            if (!definition.TryGetProperty("excerpt_strategy", out JsonElement strategy) ||
                strategy.ValueKind != JsonValueKind.String ||
                !string.Equals(
                    strategy.GetString(),
                    "preserve_start_and_end",
                    StringComparison.Ordinal))
            {
                throw InvalidDefinition(
                    "'excerpt_strategy' must be 'preserve_start_and_end'");
            }
            return settings;
        }

        private static string GetRequiredString(
            JsonElement definition,
            string propertyName)
        {
            if (!definition.TryGetProperty(propertyName, out JsonElement value) ||
                value.ValueKind != JsonValueKind.String)
            {
                throw InvalidDefinition($"'{propertyName}' must be a string");
            }
            return value.GetString()!;
        }

        private static bool GetRequiredBoolean(
            JsonElement definition,
            string propertyName) =>
            (definition.TryGetProperty(propertyName, out JsonElement value) &&
             (value.ValueKind == JsonValueKind.True ||
              value.ValueKind == JsonValueKind.False))
                ? value.ValueKind == JsonValueKind.True
                : throw InvalidDefinition($"'{propertyName}' must be a boolean");

        private static int GetRequiredPositiveInteger(
            JsonElement definition,
            string propertyName)
        {
            if (!definition.TryGetProperty(propertyName, out JsonElement value) ||
                !value.TryGetInt32(out int parsedValue) ||
                parsedValue <= 0)
            {
                throw InvalidDefinition($"'{propertyName}' must be a positive integer");
            }
            return parsedValue;
        }

        private static int GetRequiredNonNegativeInteger(
            JsonElement definition,
            string propertyName)
        {
            if (!definition.TryGetProperty(propertyName, out JsonElement value) ||
                !value.TryGetInt32(out int parsedValue) ||
                parsedValue < 0)
            {
                throw InvalidDefinition($"'{propertyName}' must be a non-negative integer");
            }
            return parsedValue;
        }

        private static InvalidDataException InvalidDefinition(string reason) =>
            new($"Input schema contains an invalid x-preprocessing definition: {reason}.");
    }

    /// <summary>
    /// Keeps the start and end of an over-long string around the separator. For example, with a 3
    /// character separator and maxLength 21, a 100 character value gives contentLength 18: the
    /// first 9 characters, the separator, then characters 91 to 99. With an odd contentLength, the
    /// end gets the extra character.
    /// </summary>
    private static string CreateExcerpt(
        string value,
        int maxLength,
        string separator)
    {
        if (value.Length <= maxLength)
            return value;

        int contentLength = maxLength - separator.Length;
        int prefixLength = contentLength / 2;
        int suffixStart = value.Length - (contentLength - prefixLength);
        // Moving either cut outward from a surrogate pair keeps the pair whole, so the result can
        // be one or two characters shorter than maxLength but never longer.
        if (SplitsSurrogatePair(value, prefixLength))
            prefixLength--;
        if (SplitsSurrogatePair(value, suffixStart))
            suffixStart++;
        return string.Concat(
            value.Substring(0, prefixLength),
            separator,
            value.Substring(suffixStart));
    }

    /// <summary>
    /// True only when the boundary falls strictly inside the string, between a high surrogate and
    /// the low surrogate that follows it.
    /// </summary>
    private static bool SplitsSurrogatePair(string value, int boundary) =>
        boundary > 0 &&
        boundary < value.Length &&
        char.IsHighSurrogate(value[boundary - 1]) &&
        char.IsLowSurrogate(value[boundary]);
}

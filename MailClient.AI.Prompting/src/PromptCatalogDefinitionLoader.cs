/*
 * Builds an in-memory prompt catalog from JSON files read through an IPromptCatalogSource: Load
 * reads the manifest, then for each listed action contract LoadAction reads its definition file,
 * input schema, instruction fragment texts and output schemas. Relative paths inside an action
 * file are resolved against that file's directory. Every JsonDocument is disposed before Load
 * returns, so any element kept in the result is cloned first. Structural problems are reported as
 * InvalidDataException naming the offending file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace MailClient.AI.Prompting;

internal sealed class PromptCatalogDefinitionLoader
{
    private const string ManifestFile = "manifest.json";

    private readonly IPromptCatalogSource _source;

    public PromptCatalogDefinitionLoader(IPromptCatalogSource source) => _source = source;

    /// <summary>
    /// A missing or non-array "actions" property surfaces as the JsonElement exception
    /// (KeyNotFoundException or InvalidOperationException) rather than InvalidDataException.
    /// </summary>
    public PromptCatalogDefinition Load()
    {
        using var manifestDocument = LoadManifestDocument(ManifestFile);
        var manifest = manifestDocument.RootElement;
        var catalogVersion = PromptCatalogPaths.GetRequiredString(manifest, "catalog_version", ManifestFile);
        var actions = new Dictionary<PromptActionContractKey, PromptCatalogActionDefinition>();
        // Ordinal set, so "Summarize" and "summarize" count as two different ids; it catches an id
        // listed twice at the manifest level, before its contracts are loaded.
        var manifestIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (var item in manifest.GetProperty("actions").EnumerateArray())
        {
            var id = PromptCatalogPaths.GetRequiredString(item, "id", ManifestFile);
            if (!manifestIds.Add(id))
            {
                throw new InvalidDataException($"Prompt catalog contains duplicate action '{id}'.");
            }
            // A contracts array that is empty is rejected as well as one that is absent or not an
            // array, so every manifest action yields at least one catalog entry.
            if (!item.TryGetProperty("contracts", out var contracts)
                || contracts.ValueKind != JsonValueKind.Array
                || contracts.GetArrayLength() == 0)
            {
                throw new InvalidDataException($"'{ManifestFile}' action '{id}' has no valid 'contracts' array.");
            }
            foreach (var contractItem in contracts.EnumerateArray())
            {
                var contractId = PromptCatalogPaths.GetRequiredString(contractItem, "id", ManifestFile);
                if (!PromptCatalogPaths.IsValidContractId(id, contractId))
                {
                    throw new InvalidDataException(
                        $"Manifest action '{id}' has invalid contract id '{contractId}'.");
                }
                var definition = PromptCatalogPaths.NormalizeRelativePath(
                    PromptCatalogPaths.GetRequiredString(
                        contractItem,
                        "definition",
                        ManifestFile));
                var action = LoadAction(id, contractId, definition);
                // The key is the (action id, contract id) pair, so one action may appear under
                // several contracts but the same pair may not repeat.
                if (!actions.TryAdd(new PromptActionContractKey(id, contractId), action))
                {
                    throw new InvalidDataException($"Prompt catalog contains duplicate action contract '{id}'/'{contractId}'.");
                }
            }
        }
        return new PromptCatalogDefinition(catalogVersion, actions);
    }

    /// <summary>
    /// Only a missing file or directory is turned into the catalog-level message; a JsonException
    /// from malformed content propagates unchanged.
    /// </summary>
    private JsonDocument LoadManifestDocument(string manifestPath)
    {
        try
        {
            return LoadJsonDocument(manifestPath);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            throw new InvalidDataException($"Prompt catalog is missing required '{manifestPath}'.", ex);
        }
    }

    private PromptCatalogActionDefinition LoadAction(
        string manifestId,
        string manifestContractId,
        string actionPath)
    {
        // Directory of the definition with forward slashes, e.g. "actions\summarize\action.json"
        // gives "actions/summarize"; a bare "action.json" gives an empty root, so referenced files
        // resolve from the catalog root.
        var actionRootPath = Path.GetDirectoryName(actionPath)?.Replace('\\', '/') ?? string.Empty;
        using var actionDocument = LoadJsonDocument(actionPath);
        var action = actionDocument.RootElement;
        var actionId = PromptCatalogPaths.GetRequiredString(action, "id", actionPath);
        // The definition file must repeat the manifest's action id and contract id exactly
        // (ordinal), which catches a manifest entry pointing at the wrong file.
        if (!string.Equals(manifestId, actionId, StringComparison.Ordinal))
        {
            throw new InvalidDataException($"Manifest action '{manifestId}' points to action '{actionId}'.");
        }
        var contract = PromptCatalogPaths.GetRequiredString(action.GetProperty("client_contract"), "id", actionPath);
        if (!string.Equals(manifestContractId, contract, StringComparison.Ordinal))
        {
            throw new InvalidDataException($"Manifest contract '{manifestContractId}' points to action contract '{contract}'.");
        }
        // The revision must be a JSON number that fits an Int32 and is at least 1: 3 passes, while
        // 0, 2.5 or "3" all fail.
        if (!action.TryGetProperty("revision", out var revisionElement)
            || revisionElement.ValueKind != JsonValueKind.Number
            || !revisionElement.TryGetInt32(out var actionRevision)
            || actionRevision < 1)
        {
            throw new InvalidDataException($"'{actionPath}' has no valid positive 'revision'.");
        }
        var actionSchemaPath = PromptCatalogPaths.CombineCatalogPath(
            actionRootPath,
            PromptCatalogPaths.GetRequiredString(action, "input_schema", actionPath));
        using var schemaDocument = LoadJsonDocument(actionSchemaPath);
        // Clone detaches the schema from schemaDocument, which is disposed when this method
        // returns.
        var actionSchema = schemaDocument.RootElement.Clone();
        // ToDictionary throws ArgumentException if the JSON object repeats a selector name, since
        // EnumerateObject yields duplicate properties.
        var selectors = action.GetProperty("selectors")
            .EnumerateObject()
            .ToDictionary(
                property => property.Name,
                property => GetSelectorPointer(property, actionPath),
                StringComparer.Ordinal);
        // Fragments are kept in file order and may be empty; only outputs require at least one
        // entry.
        var fragments = action.GetProperty("instruction_fragments")
            .EnumerateArray()
            .Select(fragment => LoadFragment(fragment, actionRootPath, actionPath))
            .ToArray();
        var outputs = action.GetProperty("outputs")
            .EnumerateArray()
            .Select(output => LoadOutput(output, actionRootPath, actionPath))
            .ToArray();
        if (outputs.Length == 0)
        {
            throw new InvalidDataException($"'{actionPath}' must declare at least one output.");
        }
        var generation = action.GetProperty("generation");
        // GetInt32 throws if the value is not a number or does not fit an Int32, so only a
        // present, integral, positive count reaches the result.
        var maxOutputTokens = generation.GetProperty("max_output_tokens").GetInt32();
        if (maxOutputTokens <= 0)
        {
            throw new InvalidDataException($"'{actionPath}' has invalid max_output_tokens.");
        }
        var execution = action.GetProperty("execution");
        var streamingPolicy = PromptCatalogPaths.GetRequiredString(execution, "streaming", actionPath);
        // Only these three literal, case-sensitive policy values are accepted.
        if (streamingPolicy is not ("disabled" or "preferred" or "required"))
        {
            throw new InvalidDataException($"'{actionPath}' has invalid streaming policy '{streamingPolicy}'.");
        }
        var maxAttempts = execution.GetProperty("max_attempts").GetInt32();
        if (maxAttempts <= 0)
        {
            throw new InvalidDataException($"'{actionPath}' has invalid max_attempts.");
        }
        return new PromptCatalogActionDefinition(
            manifestId,
            manifestContractId,
            actionPath.Replace('\\', '/'),
            actionRevision,
            actionSchema,
            selectors,
            fragments,
            outputs,
            maxOutputTokens,
            streamingPolicy,
            maxAttempts);
    }

    private PromptCatalogFragment LoadFragment(
        JsonElement fragment,
        string actionRootPath,
        string actionPath)
    {
        // The predicate is validated before the fragment file is opened, so a malformed condition
        // fails without touching the source.
        if (fragment.TryGetProperty("when", out var predicate))
        {
            ValidatePredicate(predicate, actionPath);
        }
        var id = PromptCatalogPaths.GetRequiredString(fragment, "id", actionPath);
        var content = ReadInstructionFragment(actionRootPath, fragment, actionPath);
        // The "when" element is cloned because the action document it belongs to is disposed at
        // the end of LoadAction; a missing "when" is stored as null.
        return new PromptCatalogFragment(
            id,
            content,
            fragment.TryGetProperty("when", out var whenPredicate) ? whenPredicate.Clone() : null);
    }

    private string ReadInstructionFragment(string actionRootPath, JsonElement fragment, string actionPath)
    {
        var fragmentPath = PromptCatalogPaths.CombineCatalogPath(
            actionRootPath,
            PromptCatalogPaths.GetRequiredString(fragment, "path", actionPath));
        // Disposing the reader also disposes the stream returned by the source.
        using var reader = new StreamReader(_source.OpenRead(fragmentPath));
        // "\r\n" is replaced before lone '\r'; reversing the order would turn each Windows line
        // break into two newlines. Trim then drops leading and trailing blank lines and spaces.
        return reader.ReadToEnd()
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Trim();
    }

    private PromptCatalogOutput LoadOutput(JsonElement output, string actionRootPath, string actionPath)
    {
        var type = PromptCatalogPaths.GetRequiredString(output, "type", actionPath);
        if (type != "text" && type != "json_schema")
        {
            throw new InvalidDataException($"'{actionPath}' has unsupported output type '{type}'.");
        }
        if (output.TryGetProperty("when", out var predicate))
        {
            ValidatePredicate(predicate, actionPath);
        }
        // A schema file is required and loaded only for "json_schema" outputs; a "text" output
        // keeps a null schema even if a "schema" property is present.
        JsonElement? schema = null;
        if (type == "json_schema")
        {
            var schemaPath = PromptCatalogPaths.CombineCatalogPath(
                actionRootPath,
                PromptCatalogPaths.GetRequiredString(output, "schema", actionPath));
            using var schemaDocument = LoadJsonDocument(schemaPath);
            schema = schemaDocument.RootElement.Clone();
        }
        JsonElement? validationSchema = null;
        // The validation schema is optional and allowed for either output type.
        if (output.TryGetProperty("validation_schema", out _))
        {
            var fullValidationSchemaPath = PromptCatalogPaths.CombineCatalogPath(
                actionRootPath,
                PromptCatalogPaths.GetRequiredString(output, "validation_schema", actionPath));
            using var validationSchemaDocument = LoadJsonDocument(fullValidationSchemaPath);
            validationSchema = validationSchemaDocument.RootElement.Clone();
        }
        // An absent "name" becomes null and an absent "strict" becomes false; a non-boolean
        // "strict" makes GetBoolean throw.
        return new PromptCatalogOutput(
            type,
            output.TryGetProperty("name", out var name) ? name.GetString() : null,
            output.TryGetProperty("strict", out var strict) && strict.GetBoolean(),
            schema,
            validationSchema,
            output.TryGetProperty("when", out var outputPredicate) ? outputPredicate.Clone() : null);
    }

    private static string GetSelectorPointer(JsonProperty property, string actionPath)
    {
        // Only a non-blank string is required here; the pointer's syntax is not checked.
        if (property.Value.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(property.Value.GetString()))
        {
            throw new InvalidDataException(
                $"'{actionPath}' selector '{property.Name}' must contain a JSON Pointer string.");
        }
        return property.Value.GetString()!;
    }

    private static void ValidatePredicate(JsonElement predicate, string actionPath)
    {
        // A predicate is an object with exactly one key naming the operator, e.g. {"present":
        // "/subject"} or {"not": {...}}.
        if (predicate.ValueKind != JsonValueKind.Object || predicate.EnumerateObject().Count() != 1)
        {
            throw new InvalidDataException($"'{actionPath}' contains a malformed prompt predicate.");
        }
        var property = predicate.EnumerateObject().Single();
        switch (property.Name)
        {
            case "equals":
            case "contains":
                // Exactly two properties, one of them a non-blank string "field" and one named
                // "value" of any JSON kind, e.g. {"field": "/tone", "value": "formal"}; an extra
                // key makes the count fail.
                if (property.Value.ValueKind != JsonValueKind.Object
                    || property.Value.EnumerateObject().Count() != 2
                    || !property.Value.TryGetProperty("field", out var field)
                    || field.ValueKind != JsonValueKind.String
                    || string.IsNullOrWhiteSpace(field.GetString())
                    || !property.Value.TryGetProperty("value", out _))
                {
                    throw new InvalidDataException($"'{actionPath}' contains a malformed '{property.Name}' predicate.");
                }
                break;
            case "present":
                if (property.Value.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(property.Value.GetString()))
                {
                    throw new InvalidDataException($"'{actionPath}' contains a malformed 'present' predicate.");
                }
                break;
            case "all":
            case "any":
                // An empty array passes; each child is validated recursively with the same rules,
                // so nesting depth is limited only by the JSON parser.
                if (property.Value.ValueKind != JsonValueKind.Array)
                {
                    throw new InvalidDataException($"'{actionPath}' contains a malformed '{property.Name}' predicate.");
                }
                foreach (var child in property.Value.EnumerateArray()) ValidatePredicate(child, actionPath);
                break;
            case "not":
                // The operand of "not" must itself be a single predicate object, not an array.
                ValidatePredicate(property.Value, actionPath);
                break;
            default:
                throw new InvalidDataException($"'{actionPath}' contains unsupported prompt predicate '{property.Name}'.");
        }
    }

    /// <summary>
    /// The returned document is owned by the caller, which must dispose it; the stream can be
    /// closed here because Parse has already read it completely.
    /// </summary>
    private JsonDocument LoadJsonDocument(string path)
    {
        using var stream = _source.OpenRead(path);
        return JsonDocument.Parse(stream);
    }
}

/*
 * Turns a prompt composition request into a PromptComposition. It looks up a catalog action by its
 * action and contract identifiers, processes the JSON input, and validates it against the action's
 * input schema. It then picks fragments and exactly one output contract through predicates over
 * named selector values. Selectors are JSON pointers resolved once against the processed input,
 * and both fragment and output predicates read that shared map. Request faults surface as
 * PromptCatalogValidationException keyed by pointer-like paths, unknown actions or contracts as
 * dedicated exceptions, and malformed catalog data as InvalidDataException. The two catalog
 * sources read either files under a root directory or embedded assembly resources.
 */
using System.Buffers;
using System.Buffers.Text;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MailClient.AI.Prompting;

public interface IPromptCatalogSource
{
    Stream OpenRead(string relativePath);
}

public interface IPromptComposer
{
    PromptComposition Compose(PromptCompositionRequest request);
}

public sealed class PromptCatalogActionNotFoundException : Exception
{
    public PromptCatalogActionNotFoundException(string actionId)
        : base($"The prompt catalog has no action '{actionId}'.")
    {
        ActionId = actionId;
    }

    public string ActionId { get; }
}

public sealed class PromptCatalogContractNotFoundException : Exception
{
    public PromptCatalogContractNotFoundException(string actionId, string contractId)
        : base($"The prompt catalog action '{actionId}' has no contract '{contractId}'.")
    {
        ActionId = actionId;
        ContractId = contractId;
    }

    public string ActionId { get; }

    public string ContractId { get; }
}

public sealed class PromptCatalogValidationException : Exception
{
    public PromptCatalogValidationException(
        IReadOnlyDictionary<string, string[]> errors)
        : base("The prompt catalog request is invalid.")
    {
        ArgumentNullException.ThrowIfNull(errors);
        // Copies the dictionary and each message array with ordinal keys, so later changes to the
        // caller's dictionary or arrays do not show through Errors.
        Errors = new ReadOnlyDictionary<string, string[]>(
            errors.ToDictionary(
                pair => pair.Key,
                pair => pair.Value.ToArray(),
                StringComparer.Ordinal));
    }

    public IReadOnlyDictionary<string, string[]> Errors { get; }
}

internal static class PromptCatalogValidation
{
    /// <summary>
    /// Builds an exception carrying one path with one message, the shape used for the request-level
    /// checks below.
    /// </summary>
    public static PromptCatalogValidationException Error(
        string path,
        string message)
    {
        var errors = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            [path] = [message]
        };
        return new PromptCatalogValidationException(errors);
    }
}

/// <summary>
/// Actions are keyed by action and contract identifier pairs. The input processor runs before
/// schema validation, so validation and selectors both see the processed form rather than the raw
/// request input.
/// </summary>
internal sealed class PromptCatalogRequestBuilder
{
    private readonly IReadOnlyDictionary<PromptActionContractKey, PromptCatalogActionDefinition> _actions;
    private readonly PromptCatalogInputProcessor _inputProcessor;

    public PromptCatalogRequestBuilder(
        IReadOnlyDictionary<PromptActionContractKey, PromptCatalogActionDefinition> actions,
        PromptCatalogInputProcessor inputProcessor)
    {
        _actions = actions;
        _inputProcessor = inputProcessor;
    }

    public PromptComposition Compose(PromptCompositionRequest request)
    {
        // The required checks run before trimming, so a whitespace-only identifier is reported
        // here as missing instead of failing the catalog lookup.
        if (string.IsNullOrWhiteSpace(request.ActionId))
        {
            throw PromptCatalogValidation.Error(
                "/actionId",
                "The actionId property is required.");
        }

        if (string.IsNullOrWhiteSpace(request.ContractId))
        {
            throw PromptCatalogValidation.Error(
                "/contractId",
                "The contractId property is required.");
        }

        string actionId = request.ActionId.Trim();
        string contractId = request.ContractId.Trim();
        // The action lookup precedes the input check, so an unknown action or contract is reported
        // even when the input is also missing.
        PromptCatalogActionDefinition action = GetAction(actionId, contractId);
        EnsureInputIsDefined(request.Input);

        // The processed element is what gets validated, resolved by selectors, and returned as
        // both NormalizedInput and UserInput.
        JsonElement processedInput = _inputProcessor.Process(
            request.Input,
            action.InputSchema);
        ValidateInput(processedInput, action.InputSchema);
        IReadOnlyDictionary<string, JsonElement?> selectors = ResolveSelectors(
            processedInput,
            action.Selectors);

        // Fragments without a When predicate are always kept; catalog order is preserved, and it
        // sets the order of the joined instructions.
        PromptCatalogFragment[] fragments = action.Fragments
            .Where(
                fragment =>
                    !fragment.When.HasValue ||
                    EvaluatePredicate(fragment.When.Value, selectors))
            .ToArray();
        PromptCatalogOutput output = SelectOutput(actionId, action.Outputs, selectors);
        bool streaming = ResolveStreaming(
            action.Streaming,
            request.Stream,
            actionId);

        // NormalizedInput and both schemas are cloned so the composition stays usable
        // independently of the documents backing the source elements.
        return new PromptComposition(
            ActionId: actionId,
            ContractId: action.ContractId,
            Revision: action.Revision,
            NormalizedInput: processedInput.Clone(),
            Instructions: BuildInstructions(fragments),
            UserInput: processedInput.GetRawText(),
            Output: new PromptOutputDefinition(
                output.Type,
                output.Name,
                output.Strict,
                output.Schema?.Clone(),
                output.ValidationSchema?.Clone()),
            MaxOutputTokens: action.MaxOutputTokens,
            Streaming: streaming,
            MaxAttempts: action.MaxAttempts);
    }

    private PromptCatalogActionDefinition GetAction(
        string actionId,
        string contractId)
    {
        // Scans every key for the action id first, to tell an unknown action apart from a known
        // action lacking the requested contract. Comparison is ordinal, so case must match
        // exactly.
        if (!_actions.Keys.Any(
            key => string.Equals(
                key.ActionId,
                actionId,
                StringComparison.Ordinal)))
        {
            throw new PromptCatalogActionNotFoundException(actionId);
        }

        if (!_actions.TryGetValue(
            new PromptActionContractKey(actionId, contractId),
            out PromptCatalogActionDefinition? action))
        {
            throw new PromptCatalogContractNotFoundException(
                actionId,
                contractId);
        }

        return action;
    }

    private static void EnsureInputIsDefined(JsonElement input)
    {
        // Undefined means the request carried no input at all. A JSON null is a defined value and
        // passes here, leaving it to processing and schema validation.
        if (input.ValueKind == JsonValueKind.Undefined)
        {
            throw PromptCatalogValidation.Error(
                "/input",
                "The input property is required.");
        }
    }

    private static void ValidateInput(
        JsonElement input,
        JsonElement schema)
    {
        var errors = new List<(string Path, string Message)>();
        JsonSchemaSubsetValidator.Validate(input, schema, errors);
        if (errors.Count == 0)
        {
            return;
        }

        // Groups errors by path and removes duplicate messages per path; for example, two
        // identical messages at /input/to become one entry with a single message.
        Dictionary<string, string[]> grouped = errors
            .GroupBy(error => error.Path, StringComparer.Ordinal)
            .ToDictionary(
                group => group.Key,
                group => group.Select(error => error.Message).Distinct().ToArray(),
                StringComparer.Ordinal);
        throw new PromptCatalogValidationException(grouped);
    }

    private static IReadOnlyDictionary<string, JsonElement?> ResolveSelectors(
        JsonElement input,
        IReadOnlyDictionary<string, string> selectors)
    {
        // Each selector name maps to whatever its pointer resolves to in the processed input;
        // TryGetSelector treats a null result as an absent value.
        return selectors.ToDictionary(
            selector => selector.Key,
            selector => JsonPointers.Resolve(input, selector.Value),
            StringComparer.Ordinal);
    }

    private static PromptCatalogOutput SelectOutput(
        string actionId,
        IReadOnlyList<PromptCatalogOutput> outputs,
        IReadOnlyDictionary<string, JsonElement?> selectors)
    {
        PromptCatalogOutput[] selected = outputs
            .Where(
                output => !output.When.HasValue ||
                    EvaluatePredicate(output.When.Value, selectors))
            .ToArray();
        // Exactly one output must match, and zero or several matches is a catalog error. For
        // example, two outputs without When both match, and the exception reports 2 output
        // contracts.
        if (selected.Length != 1)
        {
            throw new InvalidDataException(
                $"Prompt catalog action '{actionId}' selected " +
                $"{selected.Length} output contracts.");
        }

        return selected[0];
    }

    private static string BuildInstructions(
        IReadOnlyList<PromptCatalogFragment> fragments)
    {
        // Empty fragment texts are skipped so no blank separators appear; the texts "A", "" and
        // "B" yield "A\n\nB".
        return string.Join(
            "\n\n",
            fragments
                .Select(fragment => fragment.Text)
                .Where(text => text.Length > 0));
    }

    private static bool ResolveStreaming(
        string policy,
        bool? stream,
        string actionId)
    {
        // Combines the catalog policy with the optional client flag. Disabled returns false and
        // rejects an explicit true; required returns true and rejects an explicit false. Preferred
        // follows the client flag and defaults to true when it is null, and any other policy
        // string is a catalog data error.
        switch (policy)
        {
            case "disabled":
                if (stream == true)
                {
                    throw PromptCatalogValidation.Error(
                        "/stream",
                        $"Action '{actionId}' does not support streaming.");
                }

                return false;

            case "required":
                if (stream == false)
                {
                    throw PromptCatalogValidation.Error(
                        "/stream",
                        $"Action '{actionId}' requires streaming.");
                }

                return true;

            case "preferred":
                return stream ?? true;

            default:
                throw new InvalidDataException(
                    $"Action '{actionId}' has an invalid streaming policy.");
        }
    }

    private static bool EvaluatePredicate(
        JsonElement predicate,
        IReadOnlyDictionary<string, JsonElement?> selectors)
    {
        // A predicate object must have exactly one property naming its operator; Single throws
        // when there are none or several.
        JsonProperty operation = predicate.EnumerateObject().Single();
        switch (operation.Name)
        {
            case "equals":
                // Equals needs a resolved selector whose value equals "value". An unknown name or
                // a selector that resolved to null makes it false.
                return TryGetSelector(
                    selectors,
                    operation.Value.GetProperty("field").GetString()!,
                    out JsonElement equalsValue) &&
                    JsonElementValueComparer.AreEqual(
                        equalsValue,
                        operation.Value.GetProperty("value"));

            // Present takes the selector name as a bare string and counts a JSON null value as not
            // present.
            case "present":
                return TryGetSelector(
                    selectors,
                    operation.Value.GetString()!,
                    out JsonElement presentValue) &&
                    presentValue.ValueKind != JsonValueKind.Null;

            // Contains is false for non-array values; otherwise any array item equal to "value"
            // satisfies it.
            case "contains":
                return TryGetSelector(
                    selectors,
                    operation.Value.GetProperty("field").GetString()!,
                    out JsonElement containerValue) &&
                    containerValue.ValueKind == JsonValueKind.Array &&
                    containerValue.EnumerateArray().Any(
                        item => JsonElementValueComparer.AreEqual(
                            item,
                            operation.Value.GetProperty("value")));

            // Follows LINQ semantics, so an empty "all" list is true and an empty "any" list is
            // false.
            case "all":
                return operation.Value.EnumerateArray().All(
                    child => EvaluatePredicate(child, selectors));

            case "any":
                return operation.Value.EnumerateArray().Any(
                    child => EvaluatePredicate(child, selectors));

            // Because a missing selector makes equals, present and contains false, wrapping them
            // in not yields true when the selector is missing.
            case "not":
                return !EvaluatePredicate(operation.Value, selectors);

            default:
                throw new InvalidDataException(
                    $"Unsupported prompt predicate '{operation.Name}'.");
        }
    }

    private static bool TryGetSelector(
        IReadOnlyDictionary<string, JsonElement?> selectors,
        string name,
        out JsonElement value)
    {
        // An unknown name and a name whose pointer resolved to null both return false with a
        // default value.
        if (selectors.TryGetValue(name, out JsonElement? selector) &&
            selector.HasValue)
        {
            value = selector.Value;
            return true;
        }

        value = default;
        return false;
    }
}

public sealed class DirectoryPromptCatalogSource : IPromptCatalogSource
{
    private readonly string _root;

    public DirectoryPromptCatalogSource(string root)
    {
        if (string.IsNullOrWhiteSpace(root))
        {
            throw new ArgumentException(
                "A prompt catalog root is required.",
                nameof(root));
        }

        // The root is made absolute once here, so a relative root is taken against the current
        // directory at construction time.
        _root = Path.GetFullPath(root);
    }

    public Stream OpenRead(string relativePath)
    {
        string path = PromptCatalogPaths.ResolveContainedPath(_root, relativePath);
        return File.OpenRead(path);
    }
}

public sealed class EmbeddedResourcePromptCatalogSource : IPromptCatalogSource
{
    private readonly System.Reflection.Assembly _assembly;
    private readonly string _resourcePrefix;

    public EmbeddedResourcePromptCatalogSource(
        System.Reflection.Assembly assembly,
        string resourcePrefix)
    {
        _assembly = assembly;
        // Trailing dots and slashes are trimmed so the prefix joins with exactly one dot; for
        // example, "App.Prompts." becomes "App.Prompts".
        _resourcePrefix = string.IsNullOrWhiteSpace(resourcePrefix)
            ? throw new ArgumentException(
                "A resource prefix is required.",
                nameof(resourcePrefix))
            : resourcePrefix.TrimEnd('.', '/');
    }

    public Stream OpenRead(string relativePath)
    {
        string normalized = PromptCatalogPaths.NormalizeRelativePath(relativePath);
        // Tries up to three manifest names: slashes turned into dots, the path as given, and
        // slashes turned into backslashes. For "a.json" all three are equal, and Distinct leaves
        // the single name "App.Prompts.a.json".
        string[] candidates =
        [
            _resourcePrefix + "." + normalized.Replace('/', '.'),
            _resourcePrefix + "." + normalized,
            _resourcePrefix + "." + normalized.Replace('/', '\\')
        ];

        foreach (string candidate in candidates.Distinct(StringComparer.Ordinal))
        {
            // The first candidate that exists wins; the caller owns and must dispose the returned
            // stream.
            Stream? stream = _assembly.GetManifestResourceStream(candidate);
            if (stream is not null)
            {
                return stream;
            }
        }

        throw new FileNotFoundException(
            $"Prompt catalog resource '{normalized}' was not found.",
            normalized);
    }
}

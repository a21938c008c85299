/*
 * Builds a prompt catalog from a source and serves composition requests against it. Load reads the
 * catalog definition through the loader and hands it to the private constructor, which is the only
 * way to create an instance. The constructor keeps the contract definitions, wires a request
 * builder to them with an input processor bound to the given clock, and derives the public
 * descriptor view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;

namespace MailClient.AI.Prompting;

/// <summary>
/// Loads a prompt catalog, exposes its contracts and composes prompts from requests.
/// </summary>
public sealed class PromptCatalog : IPromptComposer
{
    private readonly IReadOnlyDictionary<PromptActionContractKey, PromptCatalogActionDefinition> _definitions;
    private readonly PromptCatalogRequestBuilder _requestBuilder;

    private PromptCatalog(PromptCatalogDefinition definition, TimeProvider timeProvider)
    {
        CatalogVersion = definition.Version;
        _definitions = definition.Contracts;
        _requestBuilder = new(_definitions, new PromptCatalogInputProcessor(timeProvider));
        // Contracts exposes only action id, contract id, definition path and revision, built once
        // here in ordinal order of action id then contract id.
        Contracts = new ReadOnlyDictionary<PromptActionContractKey, PromptActionDescriptor>(
            _definitions.OrderBy(pair => pair.Key.ActionId, StringComparer.Ordinal)
                .ThenBy(pair => pair.Key.ContractId, StringComparer.Ordinal)
                .ToDictionary(
                    pair => pair.Key,
                    pair => new PromptActionDescriptor(
                        pair.Value.ActionId,
                        pair.Value.ContractId,
                        pair.Value.DefinitionPath,
                        pair.Value.Revision)));
    }

    public string CatalogVersion { get; }
    public IReadOnlyDictionary<PromptActionContractKey, PromptActionDescriptor> Contracts { get; }

    public static PromptCatalog Load(
        IPromptCatalogSource source,
        TimeProvider? timeProvider = null)
    {
        // With no time provider given, the input processor uses the system clock.
        return new(new PromptCatalogDefinitionLoader(source).Load(), timeProvider ?? TimeProvider.System);
    }

    public PromptComposition Compose(PromptCompositionRequest request)
    {
        // All composition work, including contract lookup, happens in the request builder.
        return _requestBuilder.Compose(request);
    }
}

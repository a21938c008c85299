/*
 * Immutable record pairing a catalog version string with action definitions keyed by
 * PromptActionContractKey.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace MailClient.AI.Prompting
{
    internal sealed record PromptCatalogDefinition(
        string Version,
        IReadOnlyDictionary<PromptActionContractKey, PromptCatalogActionDefinition> Contracts);
}

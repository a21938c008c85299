/*
 * Immutable record holding one catalog action: its identifiers, definition path, revision, input
 * schema, selector map, ordered fragments and outputs, and limits for output tokens, streaming and
 * attempts.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace MailClient.AI.Prompting
{
    internal sealed record PromptCatalogActionDefinition(
        string ActionId,
        string ContractId,
        string DefinitionPath,
        int Revision,
        JsonElement InputSchema,
        IReadOnlyDictionary<string, string> Selectors,
        IReadOnlyList<PromptCatalogFragment> Fragments,
        IReadOnlyList<PromptCatalogOutput> Outputs,
        int MaxOutputTokens,
        string Streaming,
        int MaxAttempts);
}

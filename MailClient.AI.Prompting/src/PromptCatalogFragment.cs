/*
 * Immutable record of one prompt text fragment with an optional When element.
 */
using System.Text.Json;

namespace MailClient.AI.Prompting
{
    internal sealed record PromptCatalogFragment(
        string Id,
        string Text,
        JsonElement? When);
}

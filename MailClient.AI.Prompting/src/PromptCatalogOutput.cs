/*
 * Immutable record for one output: type, name, strict flag, and optional schema, validation schema
 * and When elements.
 */
using System.Text.Json;

namespace MailClient.AI.Prompting
{
    internal sealed record PromptCatalogOutput(
        string Type,
        string Name,
        bool Strict,
        JsonElement? Schema,
        JsonElement? ValidationSchema,
        JsonElement? When);
}

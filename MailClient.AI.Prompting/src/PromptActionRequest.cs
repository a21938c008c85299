using System.Text.Json;

namespace MailClient.AI.Prompting;

/// <summary>
/// Request payload: action id, model, contract id, input and an optional stream flag.
/// </summary>
public sealed class PromptActionRequest
{
    public string ActionId { get; init; } = string.Empty;
    public string Model { get; init; } = string.Empty;
    public string ContractId { get; init; } = string.Empty;
    public JsonElement Input { get; init; }
    /// <summary>
    /// Nullable, so an omitted stream flag stays distinct from an explicit false.
    /// </summary>
    public bool? Stream { get; init; }
}

/*
 * Immutable records describing a prompt composition request, a registered action with its
 * definition path and revision, and the expected output shape.
 */
using System;
using System.Text.Json;

namespace MailClient.AI.Prompting;

public sealed record PromptCompositionRequest(
    string ActionId,
    string ContractId,
    JsonElement Input,
    bool? Stream = null);

public sealed record PromptActionDescriptor(
    string ActionId,
    string ContractId,
    string DefinitionPath,
    int Revision);

/// <summary>
/// Record struct equality compares both identifiers by value, so keys built separately from the
/// same strings are equal.
/// </summary>
public readonly record struct PromptActionContractKey(
    string ActionId,
    string ContractId);

public sealed record PromptOutputDefinition(
    string Type,
    string Name,
    bool Strict,
    JsonElement? Schema,
    JsonElement? ValidationSchema)
{
    /// <summary>
    /// Ordinal comparison: only exact "json_schema" counts, so "JSON_Schema" or a null Type gives
    /// false.
    /// </summary>
    public bool IsStructured =>
        string.Equals(Type, "json_schema", StringComparison.Ordinal);
}

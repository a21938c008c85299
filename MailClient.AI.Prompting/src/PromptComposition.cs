/*
 * Bundles the settings for running one prompt and checks a model's JSON result against the output
 * definition's schemas.
 */
using System.Text.Json;

namespace MailClient.AI.Prompting;

public sealed record PromptComposition(
    string ActionId,
    string ContractId,
    int Revision,
    JsonElement NormalizedInput,
    string Instructions,
    string UserInput,
    PromptOutputDefinition Output,
    int MaxOutputTokens,
    bool Streaming,
    int MaxAttempts)
{
    public string OutputType => Output.Type;

    public bool IsValidOutput(JsonElement value)
    {
        // Unstructured output, or output without a schema, accepts any value.
        if (!Output.IsStructured || !Output.Schema.HasValue)
            return true;

        if (!PromptSchemaValidator.IsValid(Output.Schema.Value, value))
            return false;

        // A value must pass both schemas; without a validation schema only the main schema
        // applies.
        return Output.ValidationSchema is not JsonElement validationSchema
            || PromptSchemaValidator.IsValid(validationSchema, value);
    }
}

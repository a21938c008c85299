/*
 * Reports only whether a value satisfies a schema, discarding the validator's error paths and
 * messages.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace MailClient.AI.Prompting;

public static class PromptSchemaValidator
{
    public static bool IsValid(JsonElement schema, JsonElement value)
    {
        var errors = new List<(string Path, string Message)>();
        JsonSchemaSubsetValidator.Validate(value, schema, errors);
        return errors.Count == 0;
    }
}

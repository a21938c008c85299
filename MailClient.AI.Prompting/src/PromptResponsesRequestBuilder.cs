/*
 * Serializes a PromptComposition into a Responses-style JSON request body. It writes the
 * instructions, one user message holding the processed input as text, store set to false, the
 * streaming flag, the token limit, and a text format taken from the output definition. The body is
 * written with Utf8JsonWriter, then parsed and cloned so the returned element does not depend on a
 * disposed document.
 */
using System.IO;
using System.Text.Json;

namespace MailClient.AI.Prompting;

public static class PromptResponsesRequestBuilder
{
    public static JsonElement BuildResponsesRequest(
        PromptComposition composition,
        string? model = null)
    {
        ArgumentNullException.ThrowIfNull(composition);

        using var body = new MemoryStream();
        // The writer's using block ends before body.ToArray runs, so all buffered output has been
        // flushed into the stream.
        using (var writer = new Utf8JsonWriter(body))
        {
            writer.WriteStartObject();
            // Omits model when it is null or whitespace, and trims it otherwise.
            if (!string.IsNullOrWhiteSpace(model))
            {
                writer.WriteString("model", model.Trim());
            }

            writer.WriteString("instructions", composition.Instructions);
            writer.WriteStartArray("input");
            writer.WriteStartObject();
            writer.WriteString("role", "user");
            writer.WriteStartArray("content");
            writer.WriteStartObject();
            writer.WriteString("type", "input_text");
            writer.WriteString("text", composition.UserInput);
            writer.WriteEndObject();
            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndArray();
            writer.WriteBoolean("store", false);
            writer.WriteBoolean("stream", composition.Streaming);
            writer.WriteNumber(
                "max_output_tokens",
                composition.MaxOutputTokens);
            writer.WriteStartObject("text");
            writer.WriteStartObject("format");
            WriteTextFormat(writer, composition.Output);
            writer.WriteEndObject();
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        using JsonDocument document = JsonDocument.Parse(body.ToArray());
        // Clone detaches the root from the document disposed when the method returns.
        return document.RootElement.Clone();
    }

    private static void WriteTextFormat(
        Utf8JsonWriter writer,
        PromptOutputDefinition output)
    {
        writer.WriteString("type", output.Type);
        // Non-structured outputs write only the type. Structured outputs also write name, strict
        // and schema, and their Schema is dereferenced without a check, so it must be present.
        if (!output.IsStructured)
        {
            return;
        }

        writer.WriteString("name", output.Name);
        writer.WriteBoolean("strict", output.Strict);
        writer.WritePropertyName("schema");
        output.Schema!.Value.WriteTo(writer);
    }
}

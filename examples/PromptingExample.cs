/*
 * Writes a one-action prompt catalog as files into a fresh temporary folder, loads it through a
 * directory source and composes the summarize/v1 contract from input that fits its input schema.
 * From that composition it prints the instructions and the request body for a model name, and
 * checks two answers against the output schema. Input that breaks the schema is composed last, and
 * any validation errors are printed field by field. The folder is deleted in the finally block,
 * whether or not these steps succeed.
 */
using System;
using System.IO;
using System.Text.Json;
using MailClient.AI.Prompting;

namespace Examples
{
    /// <summary>
    /// Writes a one-action prompt catalog into a temporary folder, loads it, composes a prompt
    /// from input the schema accepts, builds the request body and checks a model answer.
    /// </summary>
    internal static class PromptingExample
    {
        public static void Run()
        {
            // The "N" format gives 32 hex digits without hyphens, so each run writes into a folder
            // of its own.
            string root = Path.Combine(Path.GetTempPath(), "prompt-catalog-" + Guid.NewGuid().ToString("N"));
            try
            {
                WriteCatalog(root);
                PromptCatalog catalog = PromptCatalog.Load(new DirectoryPromptCatalogSource(root));
                Console.WriteLine("catalog " + catalog.CatalogVersion + ", contracts: " + string.Join(", ", catalog.Contracts.Keys));

                using JsonDocument input = JsonDocument.Parse("{\"text\":\"The meeting moved to Friday at 10.\",\"format\":\"bullets\"}");
                // This input meets the schema written below: text is present and not empty, and
                // bullets is one of the format enum's values, which the bullets fragment's
                // condition tests through the /format selector.
                PromptComposition composition = catalog.Compose(new PromptCompositionRequest("summarize", "summarize/v1", input.RootElement));
                Console.WriteLine("instructions: " + composition.Instructions.Replace("\n", " | "));
                Console.WriteLine("request body: " + PromptResponsesRequestBuilder.BuildResponsesRequest(composition, "small-model").GetRawText());

                using JsonDocument answer = JsonDocument.Parse("{\"summary\":\"Meeting: Friday 10:00.\"}");
                using JsonDocument wrongAnswer = JsonDocument.Parse("{\"text\":\"no summary\"}");
                // The first answer holds just the required summary string; the second lacks
                // summary and carries text, which additionalProperties false also forbids.
                Console.WriteLine("answer valid: " + composition.IsValidOutput(answer.RootElement) + ", wrong answer valid: " + composition.IsValidOutput(wrongAnswer.RootElement));

                using JsonDocument badInput = JsonDocument.Parse("{\"format\":\"poem\"}");
                try
                {
                    // This input breaks the schema twice: the required text is missing and poem is
                    // not in the format enum.
                    catalog.Compose(new PromptCompositionRequest("summarize", "summarize/v1", badInput.RootElement));
                }
                catch (PromptCatalogValidationException ex)
                {
                    foreach (var error in ex.Errors)
                        Console.WriteLine("rejected " + error.Key + ": " + string.Join(" ", error.Value));
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        private static void WriteCatalog(string root)
        {
            // The manifest's definition path summarize/v1/action.json is relative to root, so this
            // folder and the file names below must stay in step with the JSON that points at them.
            string action = Path.Combine(root, "summarize", "v1");
            Directory.CreateDirectory(action);
            File.WriteAllText(Path.Combine(root, "manifest.json"),
                "{\"catalog_version\":\"1\",\"actions\":[{\"id\":\"summarize\",\"contracts\":[{\"id\":\"summarize/v1\",\"definition\":\"summarize/v1/action.json\"}]}]}");
            File.WriteAllText(Path.Combine(action, "action.json"),
                "{\"id\":\"summarize\",\"client_contract\":{\"id\":\"summarize/v1\"},\"revision\":1,\"input_schema\":\"input.schema.json\"," +
                "\"selectors\":{\"format\":\"/format\"}," +
                "\"instruction_fragments\":[{\"id\":\"base\",\"path\":\"base.md\"},{\"id\":\"bullets\",\"path\":\"bullets.md\",\"when\":{\"equals\":{\"field\":\"format\",\"value\":\"bullets\"}}}]," +
                "\"outputs\":[{\"type\":\"json_schema\",\"name\":\"summary\",\"strict\":true,\"schema\":\"output.schema.json\"}]," +
                "\"generation\":{\"max_output_tokens\":300},\"execution\":{\"streaming\":\"preferred\",\"max_attempts\":2}}");
            File.WriteAllText(Path.Combine(action, "input.schema.json"),
                "{\"type\":\"object\",\"required\":[\"text\"],\"additionalProperties\":false,\"properties\":{\"text\":{\"type\":\"string\",\"minLength\":1},\"format\":{\"enum\":[\"prose\",\"bullets\"]}}}");
            File.WriteAllText(Path.Combine(action, "output.schema.json"),
                "{\"type\":\"object\",\"required\":[\"summary\"],\"additionalProperties\":false,\"properties\":{\"summary\":{\"type\":\"string\"}}}");
            File.WriteAllText(Path.Combine(action, "base.md"), "Summarize the e-mail text.\r\n");
            File.WriteAllText(Path.Combine(action, "bullets.md"), "Answer as bullet points.");
        }
    }
}

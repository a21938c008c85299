/*
 * Loads a small prompt catalog embedded in the test assembly, either straight from the resources
 * or from a copy on disk, and checks what composing a request from it yields. The constructor
 * copies each listed resource into a fresh temporary folder and Dispose deletes it. xUnit builds a
 * new instance for each test, so every test gets its own folder that it may overwrite. Compose
 * parses a JSON input and hands it to the catalog with an action and contract id. The tests then
 * check the composition, the request body built from it, output validation, and the exceptions for
 * bad input, unknown ids and definition paths that leave the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using MailClient.AI.Prompting;
using Xunit;

namespace MailClient.Tests.Prompting
{
    /// <summary>
    /// The prompt catalog in Prompting/Catalog is embedded in this assembly; the directory tests
    /// copy it into a temporary folder first.
    /// </summary>
    public class PromptCatalogTests : IDisposable
    {
        /// <summary>
        /// Resource names are looked up under this prefix, so the embedded files must keep this
        /// folder's namespace path.
        /// </summary>
        private const string ResourcePrefix = "MailClient.Tests.Prompting.Catalog";
        /// <summary>
        /// The directory tests see only these files, so a new catalog file must be listed here as
        /// well as embedded.
        /// </summary>
        private static readonly string[] CatalogFiles =
        {
            "manifest.json", "summarize/v1/action.json", "summarize/v1/input.schema.json",
            "summarize/v1/output.schema.json", "summarize/v1/base.md", "summarize/v1/bullets.md",
        };

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets a folder name
        /// of its own.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "prompt-catalog-tests-" + Guid.NewGuid().ToString("N"));

        public PromptCatalogTests()
        {
            IPromptCatalogSource resources = new EmbeddedResourcePromptCatalogSource(typeof(PromptCatalogTests).Assembly, ResourcePrefix);
            foreach (string file in CatalogFiles)
            {
                string path = Path.Combine(root, file);
                // Creates the summarize/v1 subfolders before the first file inside them is
                // written.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using Stream source = resources.OpenRead(file);
                using FileStream target = File.Create(path);
                source.CopyTo(target);
            }
        }

        public void Dispose()
        {
            // Deletes recursively, which also removes a manifest that a test has rewritten.
            Directory.Delete(root, true);
        }

        private PromptCatalog LoadFromDirectory() => PromptCatalog.Load(new DirectoryPromptCatalogSource(root));

        /// <summary>
        /// actionId and contractId default to the catalog's one contract, so most tests pass only
        /// the input.
        /// </summary>
        private static PromptComposition Compose(PromptCatalog catalog, string input, string actionId = "summarize", string contractId = "summarize/v1")
        {
            using JsonDocument document = JsonDocument.Parse(input);
            return catalog.Compose(new PromptCompositionRequest(actionId, contractId, document.RootElement));
        }

        [Fact]
        public void LoadsTheCatalogFromADirectory()
        {
            PromptCatalog catalog = LoadFromDirectory();

            Assert.Equal("test-1", catalog.CatalogVersion);
            // Assert.Single fails unless exactly one contract is listed and returns its key-value
            // pair; the record then compares action id, contract id, definition path and revision
            // 3.
            PromptActionDescriptor descriptor = Assert.Single(catalog.Contracts).Value;
            Assert.Equal(new PromptActionDescriptor("summarize", "summarize/v1", "summarize/v1/action.json", 3), descriptor);
        }

        [Fact]
        public void LoadsTheCatalogFromEmbeddedResourcesAndComposes()
        {
            // GetExecutingAssembly is this test assembly, the same one the constructor reads, but
            // no file on disk is used here.
            PromptCatalog catalog = PromptCatalog.Load(new EmbeddedResourcePromptCatalogSource(Assembly.GetExecutingAssembly(), ResourcePrefix));

            PromptComposition composition = Compose(catalog, "{\"text\":\"Lunch moved to noon.\"}");

            // Without a format property the instructions are the base fragment alone.
            Assert.Equal("Summarize the e-mail text.", composition.Instructions);
        }

        [Fact]
        public void ComposeValidatesTheInputAndPicksFragmentsByPredicate()
        {
            PromptCatalog catalog = LoadFromDirectory();

            // The leading space in the input and the spaces around the action id are accepted, and
            // the composition reports "summarize", so the id is trimmed before lookup.
            PromptComposition composition = Compose(catalog, " {\"text\":\"Lunch moved to noon.\",\"format\":\"bullets\",\"due\":\"2026-03-01\"}", " summarize ");

            Assert.Equal("summarize", composition.ActionId);
            Assert.Equal(3, composition.Revision);
            // With format "bullets", the bullets fragment follows the base fragment, joined by one
            // blank line.
            Assert.Equal("Summarize the e-mail text.\n\nAnswer as bullet points.", composition.Instructions);
            Assert.Equal("bullets", composition.NormalizedInput.GetProperty("format").GetString());
            Assert.Equal("json_schema", composition.OutputType);
            Assert.Equal(300, composition.MaxOutputTokens);
            Assert.False(composition.Streaming);
            Assert.Equal(2, composition.MaxAttempts);
        }

        [Fact]
        public void BuildsTheResponsesRequestBody()
        {
            PromptComposition composition = Compose(LoadFromDirectory(), "{\"text\":\"Lunch moved to noon.\"}");

            // The spaces around the model name are trimmed in the body.
            JsonElement body = PromptResponsesRequestBuilder.BuildResponsesRequest(composition, " small-model ");

            Assert.Equal("small-model", body.GetProperty("model").GetString());
            Assert.Equal("Summarize the e-mail text.", body.GetProperty("instructions").GetString());
            // The input is a list of messages, and the first content part carries the input as
            // compact JSON text of type input_text.
            JsonElement content = body.GetProperty("input")[0].GetProperty("content")[0];
            Assert.Equal("input_text", content.GetProperty("type").GetString());
            Assert.Equal("{\"text\":\"Lunch moved to noon.\"}", content.GetProperty("text").GetString());
            // The body turns off storing and streaming and carries the composition's token limit.
            Assert.False(body.GetProperty("store").GetBoolean());
            Assert.False(body.GetProperty("stream").GetBoolean());
            Assert.Equal(300, body.GetProperty("max_output_tokens").GetInt32());
            JsonElement format = body.GetProperty("text").GetProperty("format");
            Assert.Equal("summary", format.GetProperty("name").GetString());
            Assert.True(format.GetProperty("strict").GetBoolean());
            Assert.Equal("object", format.GetProperty("schema").GetProperty("type").GetString());
        }

        [Fact]
        public void IsValidOutputChecksTheOutputSchema()
        {
            PromptComposition composition = Compose(LoadFromDirectory(), "{\"text\":\"Lunch moved to noon.\"}");

            using JsonDocument good = JsonDocument.Parse("{\"summary\":\"Lunch at 12.\"}");
            using JsonDocument extra = JsonDocument.Parse("{\"summary\":\"Lunch at 12.\",\"note\":1}");
            using JsonDocument wrongType = JsonDocument.Parse("{\"summary\":12}");
            // The extra property is rejected, so the output schema allows no properties beyond
            // summary; a number where a string is expected is rejected too.
            Assert.True(composition.IsValidOutput(good.RootElement));
            Assert.False(composition.IsValidOutput(extra.RootElement));
            Assert.False(composition.IsValidOutput(wrongType.RootElement));
        }

        [Fact]
        public void InputThatBreaksTheSchemaIsRejectedWithAnErrorPerPath()
        {
            PromptCatalog catalog = LoadFromDirectory();

            // Each of the four properties breaks the input schema in its own way: an empty text, a
            // format that is not accepted, a date that does not exist, and a property the schema
            // does not declare.
            PromptCatalogValidationException ex = Assert.Throws<PromptCatalogValidationException>(
                () => Compose(catalog, "{\"text\":\"\",\"format\":\"poem\",\"due\":\"2026-02-30\",\"cc\":\"x\"}"));

            // The keys are sorted ordinally so the test does not depend on the order in which
            // errors are collected.
            Assert.Equal(new[] { "/input/cc", "/input/due", "/input/format", "/input/text" }, ex.Errors.Keys.OrderBy(key => key, StringComparer.Ordinal));
            // An input without text is rejected as well.
            Assert.Throws<PromptCatalogValidationException>(() => Compose(catalog, "{\"format\":\"prose\"}"));
        }

        [Fact]
        public void UnknownActionsAndContractsAreRejected()
        {
            PromptCatalog catalog = LoadFromDirectory();

            // An unknown action and an unknown contract of a known action raise distinct
            // exceptions, each carrying the id asked for; a blank action id is a validation error
            // instead.
            Assert.Equal("translate", Assert.Throws<PromptCatalogActionNotFoundException>(() => Compose(catalog, "{\"text\":\"x\"}", "translate")).ActionId);
            PromptCatalogContractNotFoundException ex = Assert.Throws<PromptCatalogContractNotFoundException>(() => Compose(catalog, "{\"text\":\"x\"}", "summarize", "summarize/v2"));
            Assert.Equal("summarize/v2", ex.ContractId);
            Assert.Throws<PromptCatalogValidationException>(() => Compose(catalog, "{\"text\":\"x\"}", " "));
        }

        [Fact]
        public void ACatalogPathOutsideTheRootIsRefused()
        {
            // Rewrites the manifest in this test's own folder, so other tests are unaffected; a
            // definition path that climbs out with ".." makes Load throw.
            File.WriteAllText(Path.Combine(root, "manifest.json"),
                "{\"catalog_version\":\"1\",\"actions\":[{\"id\":\"summarize\",\"contracts\":[{\"id\":\"summarize/v1\",\"definition\":\"../summarize/v1/action.json\"}]}]}");
            Assert.Throws<InvalidDataException>(() => LoadFromDirectory());

            // An absolute path is refused too, even though it names the very file inside the root.
            File.WriteAllText(Path.Combine(root, "manifest.json"),
                "{\"catalog_version\":\"1\",\"actions\":[{\"id\":\"summarize\",\"contracts\":[{\"id\":\"summarize/v1\",\"definition\":\"" + Path.Combine(root, "summarize", "v1", "action.json") + "\"}]}]}");
            Assert.Throws<InvalidDataException>(() => LoadFromDirectory());
        }
    }
}

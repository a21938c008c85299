using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MailClient.MCP;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace MailClient.AI;

/// <summary>
/// Turns the PascalCase names of the assistant's tools into the snake_case names that models and
/// MCP clients see, in tool definitions and in the texts that mention them.
/// </summary>
static class SnakeCaseUtils
{
    /// <summary>
    /// "ListEmailFolders" gives "list_email_folders", "GetHTMLBody" gives "get_html_body". A name
    /// that is already snake_case comes back unchanged.
    /// </summary>
    public static string ConvertPascalCaseToSnakeCase(string name)
    {
        var sb = new StringBuilder(name.Length + 8);

        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];

            if (char.IsUpper(c))
            {
                // A capital starts a new word after a lower-case letter or digit, and also ends
                // an acronym when a lower-case letter follows it.
                bool afterLower = i > 0 && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]));
                bool endsAcronym = i > 0 && char.IsUpper(name[i - 1]) && i + 1 < name.Length && char.IsLower(name[i + 1]);

                if ((afterLower || endsAcronym) && sb.Length > 0 && sb[sb.Length - 1] != '_')
                    sb.Append('_');

                sb.Append(char.ToLowerInvariant(c));
            }
            else
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Maps each PascalCase name to its snake_case form.
    /// </summary>
    public static IReadOnlyDictionary<string, string> CreateKnownIdentifierMappings(IReadOnlyList<string> pascalCaseNames)
    {
        var mappings = new Dictionary<string, string>();

        foreach (string name in pascalCaseNames)
            mappings[name] = ConvertPascalCaseToSnakeCase(name);

        return mappings;
    }

    /// <summary>
    /// Replaces every whole-word occurrence of a known PascalCase name in <paramref name="text"/>
    /// with its snake_case form; other words stay as they are.
    /// </summary>
    public static string ReplaceKnownNames(string text, IReadOnlyDictionary<string, string> knownIdentifierMappings)
    {
        if (string.IsNullOrEmpty(text) || knownIdentifierMappings.Count == 0)
            return text;

        // Longer names are tried first, so a name that begins another one does not cut it.
        string pattern = @"\b(" + string.Join("|", knownIdentifierMappings.Keys.OrderByDescending(k => k.Length).Select(Regex.Escape)) + @")\b";

        return Regex.Replace(text, pattern, match => knownIdentifierMappings[match.Value]);
    }

    /// <summary>
    /// Wraps each tool so that its protocol name, and the tool names its description and its
    /// parameters' descriptions mention, are snake_case. The wrapped tools keep their own names.
    /// </summary>
    public static IEnumerable<McpServerTool> ConvertToolsToSnakeCase(McpServerTool[] tools, IReadOnlyList<string> pascalCaseToolNames)
    {
        var mappings = CreateKnownIdentifierMappings(pascalCaseToolNames);

        return tools.Select(tool => (McpServerTool)new SnakeCaseMcpServerTool(tool, mappings));
    }

    private sealed class SnakeCaseMcpServerTool : DelegatingMcpServerTool
    {
        private readonly IReadOnlyDictionary<string, string> mappings;

        private readonly Tool protocolTool;

        public SnakeCaseMcpServerTool(McpServerTool innerTool, IReadOnlyDictionary<string, string> mappings)
            : base(innerTool)
        {
            this.mappings = mappings;

            Tool inner = innerTool.ProtocolTool;

            protocolTool = new Tool
            {
                Name = ConvertPascalCaseToSnakeCase(inner.Name),
                Title = inner.Title,
                Description = inner.Description == null ? null : ReplaceKnownNames(inner.Description, mappings),
                InputSchema = JsonSerializer.Deserialize<JsonElement>(ReplaceKnownNames(inner.InputSchema.GetRawText(), mappings)),
                OutputSchema = inner.OutputSchema,
                Annotations = inner.Annotations,
                Icons = inner.Icons,
                Meta = inner.Meta,
            };
        }

        public override Tool ProtocolTool => protocolTool;

        public override async ValueTask<CallToolResult> InvokeAsync(RequestContext<CallToolRequestParams> request, CancellationToken cancellationToken = default)
        {
            try
            {
                return await base.InvokeAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (System.Exception ex) when (McpUtils.IsExpectedToolException(ex))
            {
                // The client knows the tools by their snake_case names only.
                throw McpUtils.CreateToolException(ex, mappings);
            }
        }
    }
}

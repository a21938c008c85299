/*
 * Validates and resolves relative paths inside a prompt catalog, and reads required JSON strings
 * and versioned contract ids from its entries. NormalizeRelativePath converts backslashes to
 * slashes and rejects unsafe forms. CombineCatalogPath and ResolveContainedPath both build on it,
 * and ResolveContainedPath also checks that the final full path stays under the root. Rejections
 * throw InvalidDataException, except in IsValidContractId, which returns false.
 */
using System.Globalization;
using System.Text.Json;

namespace MailClient.AI.Prompting;

public static class PromptCatalogPaths
{
    public static string ResolveContainedPath(
        string root,
        string relativePath)
    {
        string normalized = NormalizeRelativePath(relativePath);
        ReadOnlySpan<char> rootSpan = Path
            .GetFullPath(root)
            .TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar);
        // The trailing separator stops a sibling such as "root2" from passing the prefix check for
        // "root".
        string prefix = string.Concat(
            rootSpan.ToString(),
            Path.DirectorySeparatorChar.ToString());
        string full = Path.GetFullPath(
            Path.Combine(
                root,
                normalized.Replace(
                    '/',
                    Path.DirectorySeparatorChar)));

        // The case-insensitive comparison is a second guard after segment validation.
        if (!full.StartsWith(
                prefix,
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(
                $"Prompt catalog path escapes its root: '{relativePath}'.");
        }

        return full;
    }

    public static string NormalizeRelativePath(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath) ||
            Path.IsPathRooted(relativePath))
        {
            throw new InvalidDataException(
                $"Unsafe prompt catalog path '{relativePath}'.");
        }

        string normalized = relativePath.Replace('\\', '/');
        // After backslashes are converted, forms such as "a//b", "a/./b", "../x" and "a/" each
        // yield a rejected segment, while "a/b.txt" passes.
        if (normalized.StartsWith("/", StringComparison.Ordinal) ||
            normalized.Split('/').Any(segment => segment is ".." or "." ||
                                                 segment.Length == 0))
        {
            throw new InvalidDataException(
                $"Unsafe prompt catalog path '{relativePath}'.");
        }

        return normalized;
    }

    public static string CombineCatalogPath(
        string basePath,
        string relativePath)
    {
        // A null or empty base leaves the relative path alone. Otherwise each part is checked and
        // then the join, so "prompts" plus "mail/reply.md" gives "prompts/mail/reply.md".
        string normalizedBase = string.IsNullOrEmpty(basePath)
            ? string.Empty
            : NormalizeRelativePath(basePath);
        string normalizedRelative = NormalizeRelativePath(relativePath);

        return NormalizeRelativePath(
            string.IsNullOrEmpty(normalizedBase)
                ? normalizedRelative
                : normalizedBase + "/" + normalizedRelative);
    }

    public static string GetRequiredString(
        JsonElement value,
        string propertyName,
        string sourcePath)
    {
        // Missing, non-string and whitespace-only values all throw, with the source path named in
        // the message.
        if (!value.TryGetProperty(propertyName, out JsonElement property) ||
            property.ValueKind != JsonValueKind.String ||
            string.IsNullOrWhiteSpace(property.GetString()))
        {
            throw new InvalidDataException(
                $"'{sourcePath}' has no valid '{propertyName}'.");
        }

        return property.GetString()!;
    }

    public static bool IsValidContractId(
        string actionId,
        string contractId)
    {
        string prefix = actionId + "/v";
        // The length test guarantees at least one character after the prefix, so version[0] below
        // exists.
        if (!contractId.StartsWith(prefix, StringComparison.Ordinal) ||
            contractId.Length == prefix.Length)
        {
            return false;
        }

        string version = contractId[prefix.Length..];
        // The version must be digits with no leading zero, and int.TryParse rejects overflow. For
        // action "reply", "reply/v12" passes, but "reply/v012" and "reply/v" fail.
        return version[0] is >= '1' and <= '9' &&
               version.All(character => character is >= '0' and <= '9') &&
               int.TryParse(
                   version,
                   NumberStyles.None,
                   CultureInfo.InvariantCulture,
                   out int parsed) && parsed > 0;
    }
}

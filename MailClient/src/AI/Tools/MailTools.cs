/*
 * Gives the assistant two email tools over the folder tree under Folder.TopFolder: one lists mail
 * folders, the other searches message subjects. Both walk the tree through GetMailFolders. A
 * folder's Path is its folder_id. ListEmailFolders hands that id out, SearchEmails takes it back
 * to narrow the search, and the search results carry the same id. Results are records whose JSON
 * keys are snake_case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Query;
using Microsoft.Extensions.AI;

namespace MailClient.AI.Tools;

/// <summary>
/// The assistant's email tools over the profile's store. The functions keep their PascalCase
/// method names; the MCP server and the chat give them to clients in snake_case.
/// </summary>
static class MailTools
{
    /// <summary>
    /// The tools as functions a chat client or the MCP server can call.
    /// </summary>
    public static IReadOnlyList<AIFunction> All { get; } =
        [AIFunctionFactory.Create(ListEmailFolders), AIFunctionFactory.Create(SearchEmails)];

    [Description("Lists the user's email folders with their folder_id, name, path and message count. Use the folder_id unchanged in SearchEmails.")]
    public static EmailFolder[] ListEmailFolders()
    {
        // The path fills both folder_id and path, so the id a caller copies is exactly what
        // SearchEmails looks up.
        return GetMailFolders(Folder.TopFolder)
            .Select(folder => new EmailFolder(folder.Path, folder.Name, folder.Path, folder.MailItems.Count))
            .ToArray();
    }

    [Description("Searches the emails whose subject contains the query, in every email folder or in the folder given by a folder_id from ListEmailFolders. The newest emails come first.")]
    public static EmailSummary[] SearchEmails(
        [Description("Text the subject contains.")] string query,
        [Description("A folder_id from ListEmailFolders; omit it to search all folders.")] string? folderId = null)
    {
        IEnumerable<Folder> folders = GetMailFolders(Folder.TopFolder);

        // A null or empty folderId means every folder from the tree walk is searched.
        if (!string.IsNullOrEmpty(folderId))
        {
            Folder folder = Folder.GetFolder(folderId);

            if (folder == null)
                throw new MailExceptions.OperationException($"No email folder has the folder_id '{folderId}'. Call {nameof(ListEmailFolders)} for the current IDs.");

            // Only this folder's items are searched from here on, and it skips the mail and root
            // type test that GetMailFolders applies.
            folders = [folder];
        }

        var condition = new QueryDefinition(new FieldQuery("subject", query, FieldQuery.QueryMatchType.Contains));

        // Each item stays paired with its folder so its summary can report that folder's path as
        // folder_id. Sorting runs after all folders are merged, so the newest email from any
        // folder comes first.
        return folders
            .SelectMany(folder => folder.CreateFilteredFolder(condition).MailItems.Select(item => (folder, item)))
            .OrderByDescending(found => found.item.ReceivedDate)
            .Select(found => new EmailSummary(
                found.item.Envelope.Subject,
                found.item.Envelope.From?.ToString(),
                found.item.ReceivedDate,
                found.folder.Path,
                found.item.IsUnread))
            .ToArray();
    }

    private static IEnumerable<Folder> GetMailFolders(Folder parent)
    {
        // This is a depth-first walk with each parent before its children.
        foreach (Folder folder in parent.Subfolders)
        {
            // Account roots hold no messages themselves; their subfolders are listed.
            if ((folder.Type & FolderType.Mail) != 0 && (folder.Type & FolderType.Root) == 0)
                yield return folder;

            // Recursion continues under skipped folders too, so mail folders below an account root
            // or a non-mail folder are still listed.
            foreach (Folder subfolder in GetMailFolders(folder))
                yield return subfolder;
        }
    }

    public sealed record EmailFolder(
        [property: JsonPropertyName("folder_id")] string FolderId,
        [property: JsonPropertyName("name")] string Name,
        [property: JsonPropertyName("path")] string Path,
        [property: JsonPropertyName("message_count")] int MessageCount);

    public sealed record EmailSummary(
        [property: JsonPropertyName("subject")] string Subject,
        [property: JsonPropertyName("from")] string? From,
        [property: JsonPropertyName("received_date")] DateTime ReceivedDate,
        [property: JsonPropertyName("folder_id")] string FolderId,
        [property: JsonPropertyName("is_unread")] bool IsUnread);
}

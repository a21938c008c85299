/*
 * Declares two single-step command palette entries for answering the selected mail with AI. Both
 * use the HasAiSelectedMail availability rule and a factory that ignores its argument and builds a
 * ReplyWithAiSelectedMailUiCommand with forward false.
 */
using MailClient.Attachments;
using MailClient.Protocols.AI;
using MailClient.Storage;
using MailClient.UI.CommandPalette.Commands;
using MailClient.Utils.Threading;

namespace MailClient.UI.CommandPalette.Entries.SingleStep;

internal sealed class ReplyWithAiSelectedMailEntry : CommandPaletteSingleStepEntry
{
    /// <summary>
    /// The instruction is read from ReplyWithAI.CurrentInstruction each time the lambda runs, not
    /// when the entry is constructed.
    /// </summary>
    public ReplyWithAiSelectedMailEntry(ICommandPaletteShortcutResolver shortcutResolver)
        : base(
            shortcutResolver,
            3,
            "reply_with_ai_selected_mail",
            "Command_ReplyWithAiSelectedMail_Title",
            "Command_ReplyWithAiSelectedMail_Description",
            "Command_ReplyWithAiSelectedMail_Keywords",
            _ => new ReplyWithAiSelectedMailUiCommand(forward: false, all: false, ReplyWithAI.CurrentInstruction),
            CommandPaletteEntryAvailability.HasAiSelectedMail,
            MultiResImageResources.Reply,
            null)
    {
    }
}

/// <summary>
/// Differs from the single-reply entry only in its identifier, text keys, the ReplyAll icon and
/// passing all as true to the built command.
/// </summary>
internal sealed class ReplyAllWithAiSelectedMailEntry : CommandPaletteSingleStepEntry
{
    public ReplyAllWithAiSelectedMailEntry(ICommandPaletteShortcutResolver shortcutResolver)
        : base(
            shortcutResolver,
            4,
            "reply_all_with_ai_selected_mail",
            "Command_ReplyAllWithAiSelectedMail_Title",
            "Command_ReplyAllWithAiSelectedMail_Description",
            "Command_ReplyAllWithAiSelectedMail_Keywords",
            _ => new ReplyWithAiSelectedMailUiCommand(forward: false, all: true, ReplyWithAI.CurrentInstruction),
            CommandPaletteEntryAvailability.HasAiSelectedMail,
            MultiResImageResources.ReplyAll,
            null)
    {
    }
}

/*
 * Mirrors the tagging entry: the same shared base receives the untag identifier and text keys with
 * isTag false, so only these arguments differ between the two.
 */
namespace MailClient.UI.CommandPalette.Entries.MultiStep;

internal sealed class UntagSelectedMailEntry : CommandPaletteTagOrUntagEntry
{
    public UntagSelectedMailEntry(ICommandPaletteShortcutResolver shortcutResolver)
        : base(
            shortcutResolver,
            34,
            "untag_selected_mail",
            "Command_UntagSelectedMail_Title",
            "Command_UntagSelectedMail_Description",
            "Command_UntagSelectedMail_Keywords",
            isTag: false)
    {
    }
}

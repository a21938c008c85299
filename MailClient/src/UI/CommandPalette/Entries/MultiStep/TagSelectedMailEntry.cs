/*
 * Defines a command palette entry that passes fixed arguments to the shared tag-or-untag base,
 * with isTag true, taking only a shortcut resolver.
 */
namespace MailClient.UI.CommandPalette.Entries.MultiStep;

internal sealed class TagSelectedMailEntry : CommandPaletteTagOrUntagEntry
{
    public TagSelectedMailEntry(ICommandPaletteShortcutResolver shortcutResolver)
        : base(
            shortcutResolver,
            33,
            "tag_selected_mail",
            "Command_TagSelectedMail_Title",
            "Command_TagSelectedMail_Description",
            "Command_TagSelectedMail_Keywords",
            isTag: true)
    {
    }
}

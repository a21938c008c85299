namespace MailClient.Storage
{
    using System;

    /// <summary>
    /// Shared high bits for every stored item type; the type-specific flag enums reuse these
    /// values.
    /// </summary>
    [Flags]
    public enum ItemFlags
    {
        // deleted flag
        Deleted = 0x00010000,

        // in Outlook this is in GetProperty as "Has Attachments"
        HasAttachments = 0x00020000,

        // outlook flag Private is outside of this flag
        Private = 0x00040000
    }
}

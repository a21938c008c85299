/*
 * Flags for a folder entry in an IMAP LIST response. Each is its own bit, so they combine with
 * bitwise OR.
 */
namespace MailClient.Imap.Base {
    using System;

    [Flags]
    public enum ListResponseFlags {
        NoInferiors   = 0x00000001,
        NoSelect      = 0x00000002,
        Marked        = 0x00000004,
        Unmarked      = 0x00000008,
        HasChildren   = 0x00000010,
        HasNoChildren = 0x00000020,
        NonExistant   = 0x00000040,

        /// <summary>
        /// From here on, the bits mark special-use folders such as inbox, drafts, trash and spam,
        /// kept apart from the attribute bits above.
        /// </summary>
        Inbox         = 0x00000080,
        Drafts        = 0x00000100,
        Trash         = 0x00000200,
        Sent          = 0x00000400,
        Spam          = 0x00000800,
        Starred       = 0x00001000,
        AllMail       = 0x00002000
    }
}

/*
 * Internal flags for synchronization steps, combinable with bitwise OR.
 */
namespace MailClient.Imap {
    using System;

    [Flags]
    internal enum SynchronizeActions {
        CreateFolder     = 0x00000001,
        UploadItems      = 0x00000002,
        SynchronizeFlags = 0x00000004,
        CopyItems        = 0x00000008,

        /// <summary>
        /// A second group of bits starts at 0x10000, apart from the item-level actions above.
        /// </summary>
        NewItems = 0x00010000,
        ListSubfolders = 0x00020000
    }
}

/*
 * Mail state bits in groups: status bits from 0x2, synchronization bits from 0x100, client-only
 * bits from 0x400, and deleted and attachment bits from 0x10000. None is 0, so testing any bit
 * against None gives false.
 */
namespace MailClient.Storage
{
    using System;

    [Flags]
    public enum MailFlags
    {
        None                        = 0,
        // maps directly to outlook
        HasBeenRead                 = 0x00000002,
        Flagged                     = 0x00000004,
        Forwarded                   = 0x00000008,
        RepliedTo                   = 0x00000010,
        DispositionNotified         = 0x00000020,
        Delivered                   = 0x00000080,

        // data synchronization flag (not saved)
        DisplayUnsafeContent        = 0x00000100,
        SyncHack                    = 0x00000200,

        // client only
        DontSend                    = 0x00000400,
        DontMoveToSent              = 0x00000800,
        SchedulingProcessed         = 0x00001000,
        MarkForDownload             = 0x00002000,

        /// <summary>
        /// These use the same values, 0x10000 and 0x20000, as the Deleted and HasAttachments bits
        /// in the other item flag sets.
        /// </summary>
        Deleted                     = 0x00010000,
        HasAttachments              = 0x00020000,
    }
}

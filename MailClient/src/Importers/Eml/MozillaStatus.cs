/*
 * Internal message status bits in the EML importer's namespace, one bit per state such as read,
 * replied to, flagged or forwarded. They are tested with bitwise AND.
 */
namespace MailClient.Importers.Eml {
    using System;

    [Flags]
    internal enum MozillaStatus {
        HasBeenRead             = 0x00000001,
        RepliedTo               = 0x00000002,
        Flagged                 = 0x00000004,
        Expunged                = 0x00000008,
        HasRe                   = 0x00000010,
        Elided                  = 0x00000020,

        /// <summary>
        /// Bit 0x40 is not declared, so this group starts at 0x80.
        /// </summary>
        Offline                 = 0x00000080,
        Watched                 = 0x00000100,
        SenderAuthenticated     = 0x00000200,
        Partial                 = 0x00000400,
        Queued                  = 0x00000800,
        Forwarded               = 0x00001000,

        /// <summary>
        /// Bits 0x2000 through 0x8000 are not declared. This group restarts at 0x10000 and skips
        /// 0x20000, 0x80000 and 0x100000.
        /// </summary>
        New                     = 0x00010000,
        Ignored                 = 0x00040000,
        ImapDeleted             = 0x00200000,
        MdnReportNeeded         = 0x00400000,
        MdnReportSent           = 0x00800000,
        Template                = 0x01000000,

        /// <summary>
        /// Sits alone at 0x10000000; bits 0x02000000 through 0x08000000 are not declared.
        /// </summary>
        HasAttachments          = 0x10000000
    }
}

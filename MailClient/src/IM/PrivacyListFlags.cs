/*
 * Default-action bits for a privacy list: one allow bit and one deny bit each for incoming
 * presence, outgoing presence and messages.
 */
namespace MailClient.IM {
    using System;

    [Flags]
    public enum PrivacyListFlags {
        AllowPresenceInAsDefaultAction      = 0x0001,
        DenyPresenceInAsDefaultAction       = 0x0002,
        AllowPresenceOutAsDefaultAction     = 0x0004,
        DenyPresenceOutAsDefaultAction      = 0x0008,
        AllowMessagesAsDefaultAction        = 0x0010,
        DenyMessagesAsDefaultAction         = 0x0020
    }
}

/*
 * Permission bits for a privacy item; they are separate bits, so several can be combined on one
 * item.
 */
namespace MailClient.IM {
    using System;

    [Flags]
    public enum PrivacyItemFlags {
        AllowNothing        = 0x0001,
        AllowPresenceOut    = 0x0002,
        AllowPresenceIn     = 0x0004,
        AllowMessages       = 0x0008
    }
}

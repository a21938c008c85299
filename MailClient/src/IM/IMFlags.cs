/*
 * Direction bits for a message; they are separate bits, so both can be set together.
 */
namespace MailClient.IM {
    using System;

    [Flags]
    public enum IMFlags {
        Incoming = 0x0001,
        Outgoing = 0x0002
    }
}

/*
 * Flags for an iTIP message; only one bit is defined, at value 1.
 */
namespace MailClient.Schedule.Itip {
    using System;

    [Flags]
    public enum ItipMessageFlags {
        OutlookOriginated = 1
    }
}

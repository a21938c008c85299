namespace MailClient.Schedule.Itip {
    using System;

    /// <summary>
    /// Each flag is its own bit, so testing one does not match the other.
    /// </summary>
    [Flags]
    public enum ItipMessageItemFlags {
        Delegation = 2,
        SchedulingProcessed = 4
    }
}

namespace MailClient.Schedule.Itip {
    using System;

    /// <summary>
    /// SchedulingProcessed is 3, which overlaps the Delegation bit 2, so testing one flag also
    /// matches the other.
    /// </summary>
    [Flags]
    public enum ItipMessageItemFlags {
        Delegation = 2,
        SchedulingProcessed = 3
    }
}

namespace MailClient.Storage
{
    using System;

    /// <summary>
    /// Flagged matches MailFlags; the high bits match ItemFlags.
    /// </summary>
    [Serializable]
    [Flags]
    public enum ScheduleObjectFlags
    {
        // maps directly to outlook

        Flagged = 0x00000004,
        // an exception row of a recurring series
        IsException = 0x00000100,

        // base class flags

        // deleted flag from base class
        Deleted = 0x00010000,

        // has attachments from base class
        HasAttachments = 0x00020000,
    }
}

namespace MailClient.Storage
{
    using System;

    /// <summary>
    /// Only Rsvp is defined; keep the value 0x4.
    /// </summary>
    [Serializable]
    [Flags]
    public enum AttendeeObjectFlags
    {
        None = 0,

        // original Rsvp flag used in Outlook
        Rsvp = 0x00000004
    }
}

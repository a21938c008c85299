namespace MailClient.Storage
{
    using System;

    /// <summary>
    /// Low bits follow IMAP folder attributes; 0x00010000 marks a deleted folder.
    /// </summary>
    [Flags]
    public enum FolderFlags
    {
        None = 0,
        // http://tools.ietf.org/html/rfc3501#section-7.2.1
        NoInferiors = 0x00000001,

        // http://tools.ietf.org/html/rfc5258#section-3.2.33
        UniqueInferiorType = 0x00000002,

        // http://tools.ietf.org/html/rfc3501#section-7.2.2
        NoSelect = 0x00000004,

        /// <summary>
        /// Folder used by the client itself.
        /// </summary>
        Internal = 0x00000008,

        // custom
        HasUnseen = 0x00000010,
        // folder whose items are reminders only
        Reminders = 0x00000020,

        // deleted folder
        Deleted = 0x00010000
    }
}

namespace MailClient.Storage
{
    using System;

    /// <summary>
    /// Values match ItemFlags so shared code reads the same bits.
    /// </summary>
    [Serializable]
    [Flags]
    public enum ContactObjectFlags
    {
        // deleted flag from base class
        Deleted = 0x00010000,
        // has attachments from base class
        HasAttachments = 0x00020000,
        /// <summary>
        /// Private uses the same value as in ItemFlags.
        /// </summary>
        Private = 0x00040000
    }
}

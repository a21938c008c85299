/*
 * Serializable task state bits; the named values are not adjacent bits.
 */
using System;

namespace MailClient.Storage
{
    [Flags]
    [Serializable]
    public enum TaskFlags : int
    {
        HasAttachments = (1 << 0),
        Flagged = (1 << 2),
        Deleted = 0x40,
    }
}

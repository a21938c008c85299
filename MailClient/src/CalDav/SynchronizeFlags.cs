/*
 * Bit flags marking an item as deleted, modified, or both.
 */
using System;

namespace MailClient.CalDav
{
    [Flags]
    public enum SynchronizeFlags
    {
        Deleted = 1,
        Modified = 2
    }
}

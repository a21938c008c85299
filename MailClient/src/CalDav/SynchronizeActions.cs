/*
 * Bit flags for synchronization steps; PerSessionFlag, bit 14, sits well apart from the action
 * bits.
 */
using System;

namespace MailClient.CalDav
{
    [Flags]
    internal enum SynchronizeActions
    {
        None = 0,
        CreateFolder = 1,
        UploadItems = 2,
        SynchronizeItems = 4,
        CopyItems = 8,
        PerSessionFlag = 16384
    }
}

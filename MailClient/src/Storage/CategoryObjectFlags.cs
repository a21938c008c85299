/*
 * Category flags: Default is 0, the low bits mark label, localize and system, and a separate group
 * from 0x1000 marks item kinds.
 */
namespace MailClient.Storage
{
    using System;

    [Serializable]
    [Flags]
    public enum CategoryObjectFlags
    {
        Default         = 0x00000000,

        Label           = 0x00000001,
        Localize        = 0x00000002,
        System          = 0x00000004,

        Email           = 0x00001000,
        Task            = 0x00002000,
        Calednar        = 0x00004000,
        Contact         = 0x00008000
    }
}

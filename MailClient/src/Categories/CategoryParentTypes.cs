/*
 * Flags for the item kinds a category applies to; All is the union of the four kind bits.
 */
using System;

namespace MailClient.Categories
{
    [Serializable]
    [Flags]
    public enum CategoryParentTypes
    {
        All = 0xF000,
        Email = 0x1000,
        Task = 0x2000,
        Calendar = 0x4000,
        Contact = 0x8000
    }
}

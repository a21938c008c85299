/*
 * Declares the Win32 DestroyIcon function from User32.dll so managed code can free native icon
 * handles.
 */
using System;
using System.Runtime.InteropServices;

namespace MailClient.UI
{
    /// <summary>
    /// DestroyIcon returns nonzero on success and zero on failure.
    /// </summary>
    internal class User32
    {
        // Methods
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }


} // namespace MailClient.UI

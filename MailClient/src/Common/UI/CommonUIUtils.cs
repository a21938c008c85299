using System;
using System.ComponentModel;

namespace MailClient.Common.UI
{
    /// <summary>
    /// Facts about the session the windows run in.
    /// </summary>
    public static class CommonUIUtils
    {
        /// <summary>
        /// True while a designer hosts the forms.
        /// </summary>
        public static bool DesignMode
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }

        /// <summary>
        /// Whether the desktop is locked. A WinForms program under X11 is not told, so the
        /// desktop counts as unlocked.
        /// </summary>
        public static bool IsLockScreenVisible()
        {
            return false;
        }
    }
}

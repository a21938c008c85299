/*
 * Calls urlmon's CoInternetSetFeatureEnabled to enable one feature with the given flags; the
 * returned status is ignored and any exception from the call is swallowed.
 */
using System.Runtime.InteropServices;

namespace MailClient.UI
{
    internal static class IESoundFix
    {
        [return: MarshalAs(UnmanagedType.Error)]
        [DllImport("urlmon.dll")]
        private static extern int CoInternetSetFeatureEnabled([MarshalAs(UnmanagedType.U4)] int FeatureEntry, [MarshalAs(UnmanagedType.U4)] int dwFlags, bool fEnable);

        public static void Fix()
        {
            try
            {
                CoInternetSetFeatureEnabled(21, 0x00000002, true);
            }
            catch
            {

            }
        }

    }
}

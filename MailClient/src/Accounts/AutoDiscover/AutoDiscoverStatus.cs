/*
 * Gives each autodiscover outcome a fixed integer code, mostly written in hexadecimal.
 */
namespace MailClient.Accounts.AutoDiscover
{
    public enum AutoDiscoverStatus
    {
        NotFound = 0x194,
        NotSupported = 0x195,
        OK = 200,
        Unauthorized = 0x191
    }
}

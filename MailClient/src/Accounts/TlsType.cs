/*
 * Lists the TLS modes an account connection can use.
 */
namespace MailClient.Accounts
{
    public enum TlsType
    {
        NoTls,
        UseTlsLegacy,
        UseTlsIfAvailable,
        UseTlsAlways,
        UseTlsOnSpecialPort
    }
}

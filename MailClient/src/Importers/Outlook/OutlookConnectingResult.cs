/*
 * Outcomes of connecting for import: connected, a denied selection, not installed, or one of two
 * exception kinds.
 */
namespace MailClient.Importers.Outlook {
    public enum OutlookConnectingResult {
        Connected,
        DenySelected,
        OutlookNotInstalled,
        MSExceptionOccured,
        ExceptionOccured
    };
}

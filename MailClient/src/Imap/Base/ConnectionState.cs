/*
 * Stages of an IMAP connection, declared from disconnected through authenticated.
 */
namespace MailClient.Imap.Base {
    public enum ConnectionState {
        Disconnected,
        ConnectionEstablished,
        NonAuthenticated,
        Authenticated
    }
}

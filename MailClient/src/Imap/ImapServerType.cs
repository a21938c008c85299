/*
 * IMAP server kinds the client tells apart; Other is value 0, the default.
 */
namespace MailClient.Imap {
    public enum ImapServerType {
        Other,
        Gimap,
        Ken4,
        ArGoSoftPro
    }
}

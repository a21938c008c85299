/*
 * Transport kinds for an instant-messaging file transfer: out of band, in band, or through a SOCKS
 * proxy.
 */
namespace MailClient.IM {
    public enum FileTransferType {
        OutOfBand,
        InBand,
        SocksProxy
    }
}

/*
 * Tells whether an instant-messaging file transfer is incoming or outgoing.
 */
namespace MailClient.IM {
    public enum FileTransferDirection {
        Incoming,
        Outgoing
    }
}

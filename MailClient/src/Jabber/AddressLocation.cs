/*
 * Whether a Jabber address is home, work or unknown.
 */
namespace MailClient.Jabber {
    public enum AddressLocation {
        home,
        work,
        unknown
    }
}

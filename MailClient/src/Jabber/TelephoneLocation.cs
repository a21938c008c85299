/*
 * Whether a Jabber telephone number is home, work or unknown.
 */
namespace MailClient.Jabber {
    public enum TelephoneLocation {
        home,
        work,
        unknown
    }
}

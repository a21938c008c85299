/*
 * Email address kinds for a Jabber contact, with NONE at -1 below the real kinds.
 */
namespace MailClient.Jabber {
    public enum EmailType {
        NONE = -1,
        home = 0,
        work = 1,
        internet = 2,
        x400 = 3,
    }
}

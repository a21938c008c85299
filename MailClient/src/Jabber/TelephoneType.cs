/*
 * Telephone number kinds for a Jabber contact, with unknown at -1 and the real kinds numbered from
 * 0.
 */
namespace MailClient.Jabber {
    public enum TelephoneType {
        unknown = -1,
        voice = 0,
        fax = 1,
        pager = 2,
        msg = 3,
        cell = 4,
        video = 5,
        bbs = 6,
        modem = 7,
        isdn = 8,
        pcs = 9
    }
}

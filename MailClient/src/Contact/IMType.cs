/*
 * Instant-messaging networks a contact handle can belong to, plus Unknown.
 */
namespace MailClient.Contact
{
    public enum IMType
    {
        Skype,
        Jabber,
        ICQ,
        IRC,
        AIM,
        GoogleTalk,
        GaduGadu,
        MSN,
        Yahoo,
        Unknown
    }
}

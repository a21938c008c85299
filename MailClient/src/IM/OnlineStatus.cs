/*
 * Presence states from Unknown and Offline through FreeForChat, valued 0 to 9 in declaration
 * order, so reordering them changes their values.
 */
namespace MailClient.IM {
    public enum OnlineStatus {
        Unknown,
        Offline,
        NotAuthorized,
        CallOut,
        Invisible,
        DoNotDisturb,
        NotAvailable,
        Away,
        Online,
        FreeForChat
    }
}

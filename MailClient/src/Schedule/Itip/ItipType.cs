/*
 * iTIP message kinds; several come in an All form and an Instance form, and UnsupportedItipMessage
 * is declared last.
 */
namespace MailClient.Schedule.Itip {
    public enum ItipType {
        Publish,
        RequestAll,
        RequestInstance,
        RefreshAll,
        RefreshInstance,
        CancelAll,
        CancelInstance,
        Add,
        Reply,
        CounterAll,
        CounterInstance,
        DeclineCounterAll,
        DeclineCounterInstance,
        UnsupportedItipMessage
    }
}

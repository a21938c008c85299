/*
 * Actions that can be taken on an iTIP scheduling message: requests, replies, counters, cancels,
 * refreshes and removals.
 */
namespace MailClient.Schedule.Itip {
    public enum ItipActionType {
        Request,
        RequestAttendee,
        ReplyAccept,
        ReplyDecline,
        ReplyTentative,
        ReplyDelegate,
        Counter,
        DeclineCounter,
        Cancel,
        CancelAttendee,
        Refresh,
        Remove,
        AcceptCounter
    }
}

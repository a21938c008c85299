/*
 * How an iTIP item is classified: publish, request and reply kinds, plus Outdated, Identical and
 * Invalid.
 */
namespace MailClient.Schedule.Itip {
    public enum ItipMessageItemType {
        PublishAdd,
        RequestInvite,
        RequestReschedule,
        RequestUpdate,
        Cancel,
        Add,
        Reply,
        ReplyDelegated,
        Refresh,
        Counter,
        DeclineCounter,
        Outdated,
        Identical,
        Invalid
    }
}

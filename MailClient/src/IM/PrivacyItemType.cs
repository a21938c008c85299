/*
 * What a privacy item's resource identifier refers to: a UIN, a group, or a subscription.
 */
namespace MailClient.IM {
    public enum PrivacyItemType {
        UIN,
        Group,
        Subscription
    }
}

/*
 * One privacy-list entry: its owning list, the kind of identifier it targets, and changeable
 * permission flags.
 */
namespace MailClient.IM {
    public interface IPrivacyItem {
        IPrivacyList ParentPrivacyList { get; }

        PrivacyItemType Type { get; }
        string ResourceIdentifier { get; }

        PrivacyItemFlags Flags { get; set; }
    }
}

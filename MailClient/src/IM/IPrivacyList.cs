/*
 * Named privacy list of an instant-messaging account whose items are looked up by resource
 * identifier. FindPrivacyItem has an overload that can create an item when none matches.
 * BeginUpdate and EndUpdate are a pair meant to surround a group of changes.
 */
namespace MailClient.IM {
    using MailClient.Accounts;
    using System.Collections.Generic;

    public interface IPrivacyList {
        IIMAccount Account { get; }
        string Name { get; }

        PrivacyListFlags Flags { get; }
        IEnumerable<IPrivacyItem> Items { get; }

        IPrivacyItem FindPrivacyItem(string resourceIdentifier);
        IPrivacyItem FindPrivacyItem(string resourceIdentifier, bool createWhenMissing);
        IPrivacyItem AddPrivacyItem(IPrivacyItem item);
        void SetPrivacyItem(IPrivacyItem item);

        PrivacyItemFlags DefaultPrivacyItemFlags { get; }

        void BeginUpdate();
        void EndUpdate();
    }
}

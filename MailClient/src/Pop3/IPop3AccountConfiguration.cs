/*
 * POP3 account settings plus a store of message UIDs. CheckUID tests one UID, and one overload
 * also returns its received time. CheckUIDs checks a whole list and returns UIDs paired with their
 * times. AddUID records a new UID.
 */
namespace MailClient.Pop3 {
    using MailClient.Accounts;
    using System.Collections.Generic;

    public interface IPop3AccountConfiguration : IBindableAccountConfiguration, IAccountWithNotificationConfiguration {
        string Host { get; set; }
        int Port { get; set; }
        TlsType SSL { get; set; }

        bool LeaveMessagesOnServer { get; set; }
        int DeleteMessageInDays { get; set; }
        bool RemoveWhenDeleted { get; set; }

        List<UIDWithReceived> CheckUIDs(List<string> uidsList);
        bool CheckUID(string uid);
        bool CheckUID(string uid, out System.DateTime received);
        void AddUID(string uid);
    }
}

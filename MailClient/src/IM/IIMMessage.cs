/*
 * Read-only view of one instant message: its account and contact, direction flags, message type
 * and time, and its thread, subject and body text.
 */
namespace MailClient.IM {
    using MailClient.Accounts;
    using MailClient.Contact;
    using System;

    public interface IIMMessage {
        IIMAccount Account { get; }
        IContactIM UserIM { get; }
        IMType IMType { get; }
        string UserUIN { get; }
        IMFlags Flags { get; }

        MessageType Type { get; }
        DateTime Time { get; }
        string Thread { get; }
        string Subject { get; }
        string Message { get; }
    }
}

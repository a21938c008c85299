/*
 * Base class for notifications about a single message; it stores the message number alongside the
 * keyword given to Notification.
 */
using MailClient.Utils;

namespace MailClient.Imap.Base
{
    public class MessageNumberNotification : Notification
    {
        private readonly uint messageNumber;

        public uint MessageNumber
        {
            get { return this.messageNumber; }
        }

        public MessageNumberNotification(uint messageNumber, string keyword)
            : base(keyword)
        {
            this.messageNumber = messageNumber;
        }
    }
}

/*
 * Holds one instant message as a fixed value behind IIMMessage. The constructor takes every field
 * at once: account, contact, protocol type, user identifier, flags, message type, time, thread,
 * subject and text. Each property only returns what was passed in, and nothing can be set
 * afterwards, so a message built here cannot change while callers pass it around. No argument is
 * checked, so null strings or a null account come back as given.
 */
using System;
using MailClient.Contact;
using MailClient.Accounts;

namespace MailClient.IM
{
    public class IMMessageComposer : IIMMessage
    {
        private readonly IIMAccount account;
        private readonly IContactIM userIM;
        private readonly IMType iMType;
        private readonly string userUin;
        private readonly IMFlags flags;
        private readonly MessageType type;
        private readonly DateTime time;
        private readonly string thread;
        private readonly string subject;
        private readonly string message;

        /// <summary>
        /// Stores each argument by reference without validation; a message with a different field
        /// needs a new instance.
        /// </summary>
        public IMMessageComposer(IIMAccount account, IContactIM userIM, IMType iMType,
                string userUin, IMFlags flags, MessageType type, DateTime time, string thread,
                string subject, string message)
        {
            this.account = account;
            this.userIM = userIM;
            this.iMType = iMType;
            this.userUin = userUin;
            this.flags = flags;
            this.type = type;
            this.time = time;
            this.thread = thread;
            this.subject = subject;
            this.message = message;
        }     

        public IIMAccount Account
        {
            get { return account; }
        }

        public IContactIM UserIM
        {
            get { return userIM; }
        }

        public IMType IMType
        {
            get { return iMType; }
        }

        public string UserUIN
        {
            get { return userUin; }
        }

        public IMFlags Flags
        {
            get { return flags; }
        }

        public MessageType Type
        {
            get { return type; }
        }

        public DateTime Time
        {
            get { return time; }
        }

        public string Thread
        {
            get { return thread; }
        }

        public string Subject
        {
            get { return subject; }
        }

        public string Message
        {
            get { return message; }
        }
    }
}

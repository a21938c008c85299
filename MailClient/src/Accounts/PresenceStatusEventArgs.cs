/*
 * Carries data for two kinds of events: an extended online status, and a contact's IM entry
 * together with a flag for whether the change is the initial one. Each value is set once in the
 * constructor and exposed read-only.
 */
using System;

namespace MailClient.Accounts
{
    public class PresenceStatusEventArgs : EventArgs
    {
        private readonly MailClient.IM.ExtendedOnlineStatus status;
        public PresenceStatusEventArgs(MailClient.IM.ExtendedOnlineStatus status)
        {
            this.status = status;
        }

        public MailClient.IM.ExtendedOnlineStatus Status
        {
            get { return status;}
        }
    }

    public class ContactPropertiesChangeEventArgs : EventArgs
    {
        private readonly Contact.IContactIM contactIM;
        private readonly bool initialChange;

        /// <summary>
        /// Stores both arguments as given; a null contactim is kept, not rejected.
        /// </summary>
        public ContactPropertiesChangeEventArgs(Contact.IContactIM contactim, bool initialchange)
        {
            this.contactIM = contactim;
            this.initialChange = initialchange;
        }

        public Contact.IContactIM ContactIM
        {
            get { return contactIM; }
        }

        public bool InitialChange
        {
            get { return initialChange; }
        }
    }
}

/*
 * Presents a stored instant-message record through the IIMMessage interface. Every property reads
 * from the wrapped repository item on each access; nothing is cached. Account and UserIM also turn
 * stored ids into live objects on each read, through the account manager and the contact lookup.
 */
using System;

using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.IM
{
    public class IMMessage : IIMMessage
    {
        /// <summary>
        /// Internal, so other storage code in the assembly can reach the underlying record;
        /// instances are created only through the internal constructor.
        /// </summary>
        internal IIMMessageRepositoryItem dataObject;

        internal IMMessage(IIMMessageRepositoryItem storageItem)
        {
            this.dataObject = storageItem;
        }

        #region Implementation of IIMMessage

        public IIMAccount Account
        {
            get
            {
                // The stored account id is a string parsed with int.Parse, which throws
                // FormatException for non-numeric text. The explicit cast throws
                // InvalidCastException if the account found is not an IIMAccount.
                return (IIMAccount)AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(dataObject.AccountId));
            }
        }

        public IContactIM UserIM
        {
            get
            {
                // The contact is looked up on every read, so the result reflects the contact store
                // at that moment, not at the time the message was loaded.
                return ContactItem.FindContactIMById(dataObject.UserIMId);
            }
        }

        public IMType IMType
        {
            get
            {
                return dataObject.IMType;
            }
        }

        public string UserUIN
        {
            get
            {
                return dataObject.UserUIN;
            }
        }

        public IMFlags Flags
        {
            get
            {
                return dataObject.Flags;
            }
        }

        public MessageType Type
        {
            get
            {
                return dataObject.Type;
            }
        }

        public DateTime Time
        {
            get
            {
                return dataObject.Time;
            }
        }

        public string Thread
        {
            get
            {
                return dataObject.Thread;
            }
        }

        public string Subject
        {
            get
            {
                return dataObject.Subject;
            }
        }

        public string Message
        {
            get
            {
                return dataObject.Message;
            }
        }

        #endregion
    }
}

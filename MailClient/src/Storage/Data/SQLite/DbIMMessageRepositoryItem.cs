using System;

using MailClient.Contact;
using MailClient.IM;

namespace MailClient.Storage.Data.SQLite
{
    /// <summary>
    /// IIMMessage item inside of <see cref="DbIMMessageRepository"/>
    /// </summary>
    internal class DbIMMessageRepositoryItem : IMMessageRepositoryItem
    {
        /// <summary>
		/// A reference to the store that handles the current copy of this item.
		/// </summary>
		internal DbIMMessageRepository store;

        /// <summary>
        /// Instantiates a new instance of <see cref="DbIMMessageRepositoryItem"/>.
        /// </summary>
        /// <param name="oid">An object identification in the repository.</param>
		/// <param name="store">
        /// A reference to the store that handles the current copy of this item.
        /// </param>
        /// <param name="accountId">An ID of an account. Each IM message is connected to one of user's number</param>
        /// <param name="userIMId">An ID of an user's number that is used to send / get this message. </param>
        /// <param name="iMType">A type of an communication network, that was used to sent / recieve this message. </param>
        /// <param name="userUIN">An user's number in given communication network</param>
        /// <param name="flags">Different options that can be set to IM Message</param>
        /// <param name="type">A type of an IM message. It indicates if message is incoming or outgoing</param>
        /// <param name="time">A time of the IM message.</param>
        /// <param name="thread">An identification of thread this message is part of.</param> 
        /// <param name="subject">A subject of IM message</param>
        /// <param name="message">A text of your message</param>
        public DbIMMessageRepositoryItem(ulong oid, DbIMMessageRepository store, string accountId, ulong userIMId, IMType iMType, string userUIN, IMFlags flags, MessageType type, DateTime time, string thread, string subject, string message)
            : base(oid, accountId, userIMId, iMType, userUIN, flags, type, time, thread, subject, message)
        {
            // The store is kept so this item can be tied back to the repository that holds it.
            this.store = store;
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="DbIMMessageRepositoryItem"/>.
        /// </summary>
        /// <param name="oid">An object identification in the repository.</param>
        /// <param name="store">
        /// A store that handles the IIMMessage.
        /// </param>
        /// <param name="iMMessage">
        /// A <see cref="IIMMessageRepositoryItem"/> to copy as new independent instance of <see cref="DbIMMessageRepositoryItem"/>
        /// </param>
        public DbIMMessageRepositoryItem(ulong oid, DbIMMessageRepository store, 
            IIMMessageRepositoryItem iMMessage)
            : base(oid, iMMessage.AccountId, iMMessage.UserIMId, iMMessage.IMType,
            iMMessage.UserUIN, iMMessage.Flags, iMMessage.Type,
            iMMessage.Time, iMMessage.Thread, iMMessage.Subject, iMMessage.Message)
        {
            // Every field is read from the given message once here, so later changes to that
            // message do not reach this item.
            this.store = store;
        }

        /// <summary>
        /// Creates a copy of this object, but does not import into any repository.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="IMMessageRepositoryItem"/> that is a copy of this object.
        /// </returns>
        public override IRepositoryItem Copy()
        {
            // The copy is a plain IMMessageRepositoryItem with id 0 and no store, so it belongs to
            // no repository until it is imported. Only the field values are carried over.
            return new IMMessageRepositoryItem(0, AccountId, UserIMId, IMType,
            UserUIN, Flags, Type,
            Time, Thread, Subject, Message);
           
        }
    }
}

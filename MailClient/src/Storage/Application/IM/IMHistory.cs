/*
 * Saves instant messages to a message repository and reads them back as IMMessage sequences.
 * AddIMMessage turns one message into a repository item and links it to a stored contact's id when
 * its sender is a database-backed ContactIM. The Find overloads select messages either by that
 * contact id or by IM type plus UIN. They return either the newest N messages, newest first, or
 * the messages in a time window ending now, oldest first. Every Find overload returns its results
 * lazily, so the repository is queried only when the caller starts enumerating.
 */
namespace MailClient.Storage.Application.IM
{
	using System;
	using System.Collections.Generic;
    using MailClient.Contact;
    using MailClient.IM;
    using MailClient.Storage.Application.Contact;
    using MailClient.Storage.Data;
    using MailClient.Storage.Query;
    using ContactIM = MailClient.Storage.Application.Contact.ContactIM;

    public class IMHistory
    {
        /// <summary>
        /// Taken from RepositoryFactory once, in the constructor, and used by every method in the
        /// class.
        /// </summary>
        IIMMessageRepository messageRepository;

        internal IMHistory()
        {
            this.messageRepository = RepositoryFactory.IMMessageRepository;
        }

        public void AddIMMessage(IIMMessage message)
        {
            // Stays 0 when the sender is not a stored ContactIM, so such messages have no contact
            // link.
            ulong contactId = 0;

            ContactIM contact = message.UserIM as ContactIM;
            if (contact != null)
                contactId = contact.dataObject.Oid;

            // A message without an account is stored with an empty configuration UID. The single
            // item is wrapped in an array because Add takes a collection.
            this.messageRepository.Add(new IIMMessageRepositoryItem[]{
                    new IMMessageRepositoryItem(message.Account != null ? message.Account.Configuration.ConfigurationUID : String.Empty, contactId, 
                                        message.IMType, message.UserUIN, message.Flags, 
                                        message.Type, message.Time, message.Thread, 
                                        message.Subject, message.Message)
                });
        }

        [Obsolete(@"Use the IMType and UIN instead")]
        public IEnumerable<IMMessage> FindIMMessages(IContactIM contact)
        {
            // A count of 0 means no limit modifier is added, so every matching message is
            // returned.
            return FindIMMessages(contact, 0);
        }

        [Obsolete(@"Use the IMType and UIN instead")]
        public IEnumerable<IMMessage> FindIMMessages(IContactIM contact, Int32 messagesCount)
        {
            ContactIM dbContactIM = contact as ContactIM;
            // This method is an iterator, so the exception is raised on the first MoveNext, not
            // when the method is called.
            if (dbContactIM == null)
                throw new ArgumentException();

            // The limit is applied after sorting newest first, so a count of 20 yields the 20 most
            // recent messages.
            foreach (IIMMessageRepositoryItem storageItem in
                                messageRepository.Find(new QueryDefinition(new FieldQuery("userIMId", dbContactIM.dataObject.Oid.ToString()),
                                                                                  messagesCount != 0 ? new LimitModifier(messagesCount) : null,
                                                                                  new OrderModifier(new SortField("time", SortField.SortOrder.Descending)))))
            {
                yield return new IMMessage(storageItem);
            }
        }

        [Obsolete(@"Use the IMType and UIN instead")]
        public IEnumerable<IMMessage> FindIMMessages(IContactIM contact, DateTime newerthan)
        {
            ContactIM dbContactIM = contact as ContactIM;
            // Unlike the count overload, a contact that is not a ContactIM gives an empty sequence
            // rather than an exception.
            if (dbContactIM == null)
                yield break;

            foreach (IIMMessageRepositoryItem storageItem in
                                this.messageRepository.Find(new QueryDefinition(new BooleanQuery(true, new FieldQuery("userIMId", dbContactIM.dataObject.Oid.ToString()), 
                                                                                                               new DateQuery("time", newerthan, DateTime.Now, true)),
                                                                                  null,
                                                                                  new OrderModifier(new SortField("time", SortField.SortOrder.Ascending)))))
            {
                yield return new IMMessage(storageItem);
            }
        }

        public IEnumerable<IMMessage> FindIMMessages(IMType type, String uin)
        {
            return this.FindIMMessages(type, uin, 0);    
        }

        public IEnumerable<IMMessage> FindIMMessages(IMType type, String uin, Int32 messagesCount)
        {
            // The stored type field is matched against the enum's integer value as text, so an
            // IMType value of 2 is queried as "2".
            BooleanQuery query = new BooleanQuery(true, new FieldQuery("iMType", ((int)type).ToString()),
                                                        new FieldQuery("userUin", uin));
            
            foreach (IIMMessageRepositoryItem storageItem in
                                messageRepository.Find(new QueryDefinition(query, 
                                                                                  messagesCount != 0 ? new LimitModifier(messagesCount) : null,
                                                                                  new OrderModifier(new SortField("time", SortField.SortOrder.Descending)))))
            {
                yield return new IMMessage(storageItem);
            }
        }

        public IEnumerable<IMMessage> FindIMMessages(IMType type, String uin, DateTime newerthan)
        {
            // Same window and ascending order as the contact-based overload, but matched by IM
            // type and UIN. No limit is applied.
            foreach (IIMMessageRepositoryItem storageItem in
                                this.messageRepository.Find(new QueryDefinition(new BooleanQuery(true, new FieldQuery("iMType", ((int)type).ToString()),
                                                                                                                   new FieldQuery("userUin", uin),
                                                                                                                   new DateQuery("time", newerthan, DateTime.Now, true)),
                                                                                                               null,
                                                                                                               new OrderModifier(new SortField("time", SortField.SortOrder.Ascending)))))
            {
                yield return new IMMessage(storageItem);
            }

        }
    }
}

/*
 * Holds the nine parts of a person's name (prefix, first, middle and last name, suffix, display
 * name, nickname, initials and salutation) as plain mutable strings. Instances can be built from
 * individual values, from any IContactName, or as a copy of another ContactName. No part is
 * checked, combined or derived from the others. Null values are stored as they are. The properties
 * are virtual, so subclasses may change how each part is read or stored.
 */
using System;

namespace MailClient.Storage.Data
{
    /// <summary>
    /// Object representing name of a person
    /// </summary>
    
#region Class ContactName
    public class ContactName :  MailClient.Contact.IContactName
    {
        
        private string prefix;
        private string firstName;
        private string middleName;
        private string lastName;
        private string suffix;
        private string displayName;
        private string nickName;
        private string initials;
        private string salutation;



        /// <summary>
        /// Copies each part through the interface getters, so later changes to the source do not
        /// affect this instance.
        /// </summary>
        public ContactName(MailClient.Contact.IContactName item) : this(item.Prefix, item.FirstName, item.MiddleName, item.LastName, item.Suffix, item.DisplayName, item.NickName, item.Initials, item.Salutation)
        {
        }
        /// <summary>
        /// Reads Salutation from the source's field but the other parts through its properties, so
        /// an override of the Salutation getter is bypassed here.
        /// </summary>
        public ContactName(ContactName item) : this(item.Prefix, item.FirstName, item.MiddleName, item.LastName, item.Suffix, item.DisplayName, item.NickName, item.Initials, item.salutation)
        {
        }
        /// <summary>
        /// Arguments are positional strings in the order prefix, first, middle, last, suffix,
        /// display, nick, initials, salutation; swapping two arguments stores them under the wrong
        /// parts without any error.
        /// </summary>
        public ContactName(string prefix, string firstName, string middleName,
            string lastName, string suffix, string displayName, string nickName,
            string initials, string salutation)
        {
            this.prefix = prefix;
            this.firstName = firstName;
            this.middleName = middleName;
            this.lastName = lastName;
            this.suffix = suffix;
            this.displayName = displayName;
            this.nickName = nickName;
            this.initials = initials;
            this.salutation = salutation;
        }

        #region Properties
        
        /// <summary>
        /// Each setter stores the value as given, including null or empty, and changes nothing else
        /// on the object.
        /// </summary>
        public virtual string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }
        
        public virtual string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }
        
        public virtual string MiddleName
        {
            get { return middleName; }
            set { middleName = value; }
        }
        
        public virtual string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }
        
        public virtual string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }
        
        public virtual string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        
        public virtual string NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }
        
        public virtual string Initials
        {
            get { return initials; }
            set { initials = value; }
        }

        public virtual string Salutation
        {
            get { return salutation; }
            set { salutation = value; }
        }
        #endregion
    }
#endregion
}

using System;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A contact of the contact list was opened.
    /// </summary>
    public class ContactDoubleClickedEventArgs : EventArgs
    {
        private readonly ContactItem contact;

        public ContactDoubleClickedEventArgs(ContactItem contact)
        {
            this.contact = contact;
        }

        public ContactItem Contact
        {
            get { return contact; }
        }
    }
}

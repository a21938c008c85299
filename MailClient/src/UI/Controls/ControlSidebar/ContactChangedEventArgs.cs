using System;
using MailClient.Storage.Application.Contact;
using MailClient.Mail;

namespace MailClient.UI.Controls.ControlSidebar
{
	/// <summary>
	/// Provides data for the <see cref="SidebarContactInfo.ContactChanged"/> event.
	/// </summary>
    public class ContactChangedEventArgs : EventArgs
    {
	    /// <summary>
	    /// Holds the values given to the constructor; the event arguments cannot be changed
	    /// afterward.
	    /// </summary>
	    private ContactItem contact;	//The contact, from which the data on the sidebar were generated.
		private MailAddress mailAddress;	//The mail address, from which the data on the sidebar were generated.
	
	    /// <summary>
		/// Gets the <see cref="ContactItem"/> of the control.
		/// </summary>
		public ContactItem Contact {
		    get {
		        return contact;
		    }
		}
		
		/// <summary>
		/// Gets the <see cref="MailAddress"/> of the control
		/// </summary>
		public MailAddress MailAddress {
		    get {
		        return mailAddress;
		    }
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ContactChangedEventArgs"/> class using a <see cref="ContactItem"/> and <see cref="MailAddress"/>.
		/// </summary>
		/// <param name="contact">The contact, from which the data on the sidebar were generated.</param>
		/// <param name="mailAddress">The mail address, from which the data on the sidebar were generated.</param>
		public ContactChangedEventArgs(ContactItem contact, MailAddress mailAddress) {
		    this.contact = contact;
		    this.mailAddress = mailAddress;
		}
    }
}

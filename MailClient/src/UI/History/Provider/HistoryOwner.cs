using System;
using System.Collections.Generic;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.History.Provider
{
	/// <summary>
	/// Whose history is looked up: a contact with all its addresses, or a single mail address.
	/// The providers compare owners by reference, so each look-up makes a new owner.
	/// </summary>
	public class HistoryOwner
	{
		private readonly ContactItem contact;
		private readonly List<string> mailAddresses = new List<string>();
		private readonly List<IContactIM> instantMessengers = new List<IContactIM>();
		private readonly List<string> skypeNames = new List<string>();

		public HistoryOwner(ContactItem contact)
		{
			this.contact = contact;

			foreach (IContactEmail email in contact.Emails)
			{
				if (email.Email != null && !String.IsNullOrEmpty(email.Email.Address) && !mailAddresses.Contains(email.Email.Address))
					mailAddresses.Add(email.Email.Address);
			}

			foreach (IContactIM im in contact.InstantMessengers)
			{
				if (String.IsNullOrEmpty(im.Uin))
					continue;

				if (im.IMType == IMType.Skype)
					skypeNames.Add(im.Uin);
				else
					instantMessengers.Add(im);
			}
		}

		public HistoryOwner(MailAddress address)
		{
			if (address != null && !String.IsNullOrEmpty(address.Address))
				mailAddresses.Add(address.Address);
		}

		/// <summary>
		/// The contact, or null when only a mail address is known.
		/// </summary>
		public ContactItem Contact
		{
			get { return contact; }
		}

		public IList<string> MailAddresses
		{
			get { return mailAddresses; }
		}

		/// <summary>
		/// The chat handles of the contact other than Skype.
		/// </summary>
		public IList<IContactIM> InstantMessengers
		{
			get { return instantMessengers; }
		}

		public IList<string> SkypeNames
		{
			get { return skypeNames; }
		}
	}
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MimeKit;

namespace MailClient.Mail
{
	/// <summary>
	/// An address list (To, Cc, Bcc). <see cref="AsReadOnly"/> gives a view that refuses changes.
	/// </summary>
	[Serializable]
	public class MailAddressCollection : Collection<MailAddress>
	{
		public MailAddressCollection()
		{
		}

		private MailAddressCollection(IList<MailAddress> list) : base(list)
		{
		}

		public MailAddressCollection AsReadOnly()
		{
			return new MailAddressCollection(new ReadOnlyCollection<MailAddress>(this.Items));
		}

		/// <summary>
		/// Reads an address list header value; the members of groups are taken as plain mailboxes.
		/// A value that does not parse as a list gives the mailboxes that do.
		/// </summary>
		public static MailAddressCollection FromEncodedString(string encoded)
		{
			MailAddressCollection result = new MailAddressCollection();
			if (String.IsNullOrEmpty(encoded))
				return result;

			InternetAddressList list;
			if (InternetAddressList.TryParse(encoded, out list))
			{
				foreach (MailboxAddress mailbox in list.Mailboxes)
					result.Add(new MailAddress(mailbox.Name, mailbox.Address));
			}
			else
			{
				foreach (string item in encoded.Split(','))
				{
					MailboxAddress mailbox;
					if (MailboxAddress.TryParse(item, out mailbox))
						result.Add(new MailAddress(mailbox.Name, mailbox.Address));
				}
			}
			return result;
		}

		/// <summary>
		/// The list as a header value, the reverse of <see cref="FromEncodedString"/>.
		/// </summary>
		public string ToEncodedString()
		{
			List<string> items = new List<string>(this.Count);
			foreach (MailAddress address in this)
				items.Add(address.ToEncodedString());
			return String.Join(", ", items.ToArray());
		}
	}
}

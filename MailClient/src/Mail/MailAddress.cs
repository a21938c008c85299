using System;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace MailClient.Mail
{
	/// <summary>
	/// A mailbox: a display name and an address (local-part@domain). Neither is ever null; an
	/// address without a display name has an empty <see cref="Name"/>.
	/// </summary>
	/// <remarks>
	/// The constructors take the address as given, so stored data always loads; <see cref="TryCreate(string, out MailAddress)"/>
	/// checks that an address is valid. Account configurations keep addresses, hence Serializable.
	/// </remarks>
	[Serializable]
	public class MailAddress
	{
		/// <summary>
		/// Stands for "no valid address"; TryCreate hands it out on failure.
		/// </summary>
		public static readonly MailAddress Invalid = new MailAddress(String.Empty, String.Empty);

		private readonly string name;
		private readonly string address;

		public MailAddress(string address) : this(null, address)
		{
		}

		public MailAddress(string name, string address)
		{
			this.name = name == null ? String.Empty : name.Trim();
			this.address = address == null ? String.Empty : address.Trim();
		}

		public string Name
		{
			get { return this.name; }
		}

		public string Address
		{
			get { return this.address; }
		}

		/// <summary>
		/// The domain part of the address, empty when there is none.
		/// </summary>
		public string Host
		{
			get
			{
				int at = this.address.LastIndexOf('@');
				return at < 0 ? String.Empty : this.address.Substring(at + 1);
			}
		}

		public static MailAddress Create(string name, string address)
		{
			return new MailAddress(name, address);
		}

		/// <summary>
		/// Parses an address, with or without a display name ("Name &lt;a@b&gt;" or "a@b"). Returns false
		/// and <see cref="Invalid"/> when it is not one valid mailbox.
		/// </summary>
		public static bool TryCreate(string address, out MailAddress result)
		{
			MailboxAddress mailbox;
			if (address != null && MailboxAddress.TryParse(address, out mailbox) && IsValid(mailbox.Address))
			{
				result = new MailAddress(mailbox.Name, mailbox.Address);
				return true;
			}
			result = Invalid;
			return false;
		}

		/// <summary>
		/// Checks the address and pairs it with the display name. Returns false and
		/// <see cref="Invalid"/> when the address is not valid.
		/// </summary>
		public static bool TryCreate(string name, string address, out MailAddress result)
		{
			MailboxAddress mailbox;
			if (address != null && MailboxAddress.TryParse(address.Trim(), out mailbox) && IsValid(mailbox.Address))
			{
				result = new MailAddress(name, mailbox.Address);
				return true;
			}
			result = Invalid;
			return false;
		}

		private static bool IsValid(string address)
		{
			int at = address.LastIndexOf('@');
			return at > 0 && at < address.Length - 1;
		}

		/// <summary>
		/// Reads the form <see cref="ToDisplayString"/> writes, as typed by a user. Text that does
		/// not parse becomes the address as it is.
		/// </summary>
		public static MailAddress CreateFromDisplay(string display)
		{
			if (display == null)
				return new MailAddress(String.Empty);

			InternetAddressList list;
			if (InternetAddressList.TryParse(display, out list))
				foreach (MailboxAddress mailbox in list.Mailboxes)
					return new MailAddress(mailbox.Name, mailbox.Address);

			return new MailAddress(display);
		}

		/// <summary>
		/// Reads the form <see cref="ToEncodedString"/> writes (a header value with RFC 2047
		/// encoded words). Text that does not parse becomes the address as it is.
		/// </summary>
		public static MailAddress FromEncoded(string encoded)
		{
			return CreateFromDisplay(encoded);
		}

		public static explicit operator MailAddress(string address)
		{
			return CreateFromDisplay(address);
		}

		/// <summary>
		/// "Name &lt;address&gt;", quoted where the name needs it, or the address alone.
		/// </summary>
		public string ToDisplayString()
		{
			if (this.name.Length == 0)
				return this.address;

			StringBuilder builder = new StringBuilder();
			if (this.name.IndexOfAny(new char[] { '"', ',', ';', ':', '<', '>', '@', '(', ')', '[', ']', '\\' }) >= 0)
				MimeUtils.AppendQuoted(builder, this.name);
			else
				builder.Append(this.name);
			return builder.Append(" <").Append(this.address).Append('>').ToString();
		}

		/// <summary>
		/// The mailbox as a header value: the display name in RFC 2047 encoded words where it is
		/// not plain ASCII.
		/// </summary>
		public string ToEncodedString()
		{
			if (this.name.Length == 0)
				return this.address;

			string phrase = Encoding.ASCII.GetString(Rfc2047.EncodePhrase(Encoding.UTF8, this.name));
			return phrase + " <" + this.address + ">";
		}

		public override string ToString()
		{
			return this.ToDisplayString();
		}
	}
}

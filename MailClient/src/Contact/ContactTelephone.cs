/*
 * Holds one contact telephone entry as a prefix, number, suffix, purpose, description and primary
 * flag. The constructor and every string setter throw ArgumentNullException on null, so code
 * reading these fields never needs a null check, though empty strings are allowed. A second
 * constructor copies another IContactTelephone through the validating one. IsEmpty treats an entry
 * as blank when its three number parts are null or empty.
 */
using System;
using MailClient.Contact;

namespace MailClient.Contact
{
	public sealed class ContactTelephone : IContactTelephone
	{
		private string prefix;
		private string telephone;
		private string suffix;
		private string purpose;
		private string description;
		private bool isPrimary;

		/// <summary>
		/// Arguments are checked in the order prefix, telephone, suffix, purpose, description, so
		/// the first null one is named in the exception and no field has been assigned when it is
		/// thrown.
		/// </summary>
		public ContactTelephone(string prefix, string telephone, string suffix, string purpose, string description, bool isPrimary)
		{
			if (prefix == null)
			{
				throw new ArgumentNullException("prefix");
			}
			if (telephone == null)
			{
				throw new ArgumentNullException("telephone");
			}
			if (suffix == null)
			{
				throw new ArgumentNullException("suffix");
			}
			if (purpose == null)
			{
				throw new ArgumentNullException("purpose");
			}
			if (description == null)
			{
				throw new ArgumentNullException("description");
			}
			this.prefix = prefix;
			this.telephone = telephone;
			this.suffix = suffix;
			this.purpose = purpose;
			this.description = description;
			this.isPrimary = isPrimary;
			return;
		}

		/// <summary>
		/// Copies by reading the source's six properties and passing them to the validating
		/// constructor, so a null string in the source fails exactly as it would in direct
		/// construction.
		/// </summary>
		public ContactTelephone(MailClient.Contact.IContactTelephone item) : this(item.Prefix, item.Telephone, item.Suffix, item.Purpose, item.Description, item.IsPrimary)
		{
		}

		/// <summary>
		/// Only Telephone, Prefix and Suffix are tested, so an entry that has just a purpose or
		/// description still counts as empty; for example ("", "", "", "Work", "Desk", true)
		/// returns true.
		/// </summary>
		public bool IsEmpty()
		{
			return String.IsNullOrEmpty(this.Telephone) && String.IsNullOrEmpty(this.Prefix) && String.IsNullOrEmpty(this.Suffix);
		}

		public string Prefix
		{
			get
			{
				return this.prefix;
			}
			set
			{
				if (value != null)
				{
					this.prefix = value;
					return;
				}
				throw new ArgumentNullException("value");
			}
		}

		public string Telephone
		{
			get
			{
				return this.telephone;
			}
			set
			{
				if (value != null)
				{
					this.telephone = value;
					return;
				}
				throw new ArgumentNullException("value");
			}
		}

		public string Suffix
		{
			get
			{
				return this.suffix;
			}
			set
			{
				if (value != null)
				{
					this.suffix = value;
					return;
				}
				throw new ArgumentNullException("value");
			}
		}

		public string Purpose
		{
			get
			{
				return this.purpose;
			}
			set
			{
				if (value != null)
				{
					this.purpose = value;
					return;
				}
				throw new ArgumentNullException("value");
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				if (value != null)
				{
					this.description = value;
					return;
				}
				throw new ArgumentNullException("value");
			}
		}

		public bool IsPrimary
		{
			get
			{
				return this.isPrimary;
			}
			set
			{
				this.isPrimary = value;
				return;
			}
		}
	}
}

/*
 * Exposes the name parts of a contact item as properties that read straight from the item's data
 * object and write back through the item's update calls. Every setter follows one pattern. If the
 * new value equals the stored one, nothing happens. Otherwise it opens an update on the parent
 * item, stores the value, reports the changed field by a lower-camel-case key, and closes the
 * update.
 */
using MailClient.Contact;

namespace MailClient.Storage.Application.Contact
{
	public class ContactName : IContactName
	{
		/// <summary>
		/// This is the owning item. Every get and set goes through its DataObject, so no name data
		/// is cached here.
		/// </summary>
		private ContactItem parentItem;

		internal ContactName(ContactItem parentItem)
		{
			this.parentItem = parentItem;
		}

		#region IContactName Members

		public string DisplayName
		{
			get
			{
				return parentItem.DataObject.Name.DisplayName;
			}
			set
			{
				// The comparison is an ordinal, case-sensitive string test. Setting "Ann" over
				// "Ann" makes no update calls, while "ann" over "Ann" does, and null and an empty
				// string also count as different.
				if (parentItem.DataObject.Name.DisplayName != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.DisplayName = value;
					// The field is reported after the new value is stored and before the update is
					// closed, with this name object as the source.
					parentItem.UpdateField(this, "displayName");
					parentItem.EndUpdate();
				}
			}
		}

		public string FirstName
		{
			get
			{
				return parentItem.DataObject.Name.FirstName;
			}
			set
			{
				if (parentItem.DataObject.Name.FirstName != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.FirstName = value;
					parentItem.UpdateField(this, "firstName");
					parentItem.EndUpdate();
				}
			}
		}

		public string Initials
		{
			get
			{
				return parentItem.DataObject.Name.Initials;
			}
			set
			{
				if (parentItem.DataObject.Name.Initials != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.Initials = value;
					parentItem.UpdateField(this, "initials");
					parentItem.EndUpdate();
				}
			}
		}

		public string LastName
		{
			get
			{
				return parentItem.DataObject.Name.LastName;
			}
			set
			{
				if (parentItem.DataObject.Name.LastName != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.LastName = value;
					parentItem.UpdateField(this, "lastName");
					parentItem.EndUpdate();
				}
			}
		}

		public string MiddleName
		{
			get
			{
				return parentItem.DataObject.Name.MiddleName;
			}
			set
			{
				if (parentItem.DataObject.Name.MiddleName != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.MiddleName = value;
					parentItem.UpdateField(this, "middleName");
					parentItem.EndUpdate();
				}
			}
		}

		public string NickName
		{
			get
			{
				return parentItem.DataObject.Name.NickName;
			}
			set
			{
				if (parentItem.DataObject.Name.NickName != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.NickName = value;
					parentItem.UpdateField(this, "nickName");
					parentItem.EndUpdate();
				}
			}
		}

		public string Prefix
		{
			get
			{
				return parentItem.DataObject.Name.Prefix;
			}
			set
			{
				if (parentItem.DataObject.Name.Prefix != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.Prefix = value;
					parentItem.UpdateField(this, "prefix");
					parentItem.EndUpdate();
				}
			}
		}

		public string Suffix
		{
			get
			{
				return parentItem.DataObject.Name.Suffix;
			}
			set
			{
				if (parentItem.DataObject.Name.Suffix != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.Suffix = value;
					parentItem.UpdateField(this, "suffix");
					parentItem.EndUpdate();
				}
			}
		}

		public string Salutation
		{
			get
			{
				return parentItem.DataObject.Name.Salutation;
			}
			set
			{
				// This setter reports its change under the key salutation. Like the other setters,
				// it assumes the parent item and its Name object are not null.
				if (parentItem.DataObject.Name.Salutation != value)
				{
					parentItem.BeginUpdate();
					parentItem.DataObject.Name.Salutation = value;
					parentItem.UpdateField(this, "salutation");
					parentItem.EndUpdate();
				}
			}
		}

		#endregion
	}
}

/*
 * A contact list built on the generic item list, with a nested behaviour object that supplies sort
 * fields, row building, and open and key handling. Opening items can start a new mail to the
 * selected contacts' primary addresses when DoSendMail is set. It then calls the
 * ContactDoubleClicked handlers for each selected contact. Pressing Delete and the delete menu
 * share one confirmation path that removes the selection from the folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Controls
{
	// nepouzivat tuto classu, pouzivat controlContacts
	public class controlContactsNonGenericParent
		:
		controlItemList<ContactItem, ContactFolder, ContactItemCollection> { }

	public partial class controlContacts : controlContactsNonGenericParent
	{
		public delegate void ContactActionCallback(ContactItem contact);

		/// <summary>
		/// Holds the owning control so it can reach that control's private flag, callback and
		/// delete logic as a nested class.
		/// </summary>
		protected class ContactItemBehaviour : ItemBehaviour
		{
			private controlContacts parentControl;

			public ContactItemBehaviour(controlContacts parentControl)
			{
				this.parentControl = parentControl;
			}

			#region ItemBehaviour Members

			public override ContextMenuStrip ItemContextMenu
			{
				get { return null; }
			}

			public override Storage.Query.SortField GetSortField(string columnName)
			{
				// Any unknown column name falls back to the primary email sort, the same as
				// "Email".
				switch (columnName)
				{
					case "Email":
						return ContactFolder.PrimaryEmailSort;
					case "Name":
						return ContactFolder.DisplayNameSort;
					case "Caption":
						return ContactFolder.CaptionSort;
					default:
						return ContactFolder.PrimaryEmailSort;
				}
			}

			public override ListViewItem CreateListViewItem(ICollection<ColumnItem> fields, ContactItem contact)
			{
				ListViewItem item;

				int i = 0;
				// One empty sub-item per column is created first, so index i matches the i-th
				// column in the order of fields. Columns with no case below stay empty but still
				// get their Tag.
				item = new ListViewItem(new string[fields.Count]);
				foreach (ColumnItem column in fields)
				{
					switch (column.Name)
					{
						case "Name": item.SubItems[i].Text = contact.Name.DisplayName; break;
						case "Caption": item.SubItems[i].Text = contact.Caption; break;
						// A contact without a primary email shows an empty string instead of
						// throwing.
						case "Email": item.SubItems[i].Text = (contact.PrimaryEmail == null ? String.Empty : contact.PrimaryEmail.Email.Address); break;
					}
					item.SubItems[i].Tag = column.Name;
					i++;
				}
				// The row keeps a reference to its contact.
				item.Tag = contact;
				item.Name = contact.ToString();

				return item;
			}

			public override void OnOpen(object sender, EventArgs e)
			{
				// Both steps can run on one open: first the mail window, then the callback once
				// per selected contact.
				if (parentControl.doSendMail)
				{
					parentControl.SendMail();
				}

				if (parentControl.fz != null)
				{
					foreach (ContactItem contact in parentControl.SelectedContacts)
					{
						// Calls every handler added through ContactDoubleClicked.
						parentControl.fz(contact);
					}
				}
			}

			public override void OnKeyDown(object sender, KeyEventArgs e)
			{
				// Delete goes through the same confirmation as the menu item.
				if (e.KeyCode == Keys.Delete)
				{
					parentControl.DeleteContact();
				}
			}

			#endregion
		}

		private bool doSendMail = false;
		private ContactActionCallback fz;

		public controlContacts()
		{
			InitializeComponent();
			// Installs the contact-specific behaviour into the base list's handler field.
			behaviourHandler = new ContactItemBehaviour(this);
		}

		#region Properties
		[System.ComponentModel.Category("Mail")]
		public bool DoSendMail
		{
			get { return doSendMail; }
			set { doSendMail = value; }
		}

		[System.ComponentModel.Category("contactList")]
		public bool AllowContactsMultiSelect
		{
			// Reads and writes the list view directly, so the setting takes effect on the visible
			// list.
			get { return this.listView.MultiSelect; }
			set { this.listView.MultiSelect = value; }
		}
		#endregion

		#region Events

		/// <summary>
		/// Handlers are stored in fz, and Synchronized makes each add and remove lock on this
		/// instance.
		/// </summary>
		[System.ComponentModel.Category("ContactList")]
		public event ContactActionCallback ContactDoubleClicked
		{
			// Predpokladam, ze chceme mit moznost se odhlasit
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { fz += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { fz -= value; }
		}

		#endregion

		public IEnumerable<ContactItem> SelectedContacts
		{
			get { return SelectedItems; }
		}

		public void ShowContactProperties()
		{
			// Only the current item is opened, not the whole selection, and nothing happens when
			// there is none.
			ContactItem contact = CurrentItem;
			if (contact != null)
			{
				Forms.formContact form = new MailClient.UI.Forms.formContact(contact);
				form.Show();
			}
		}

		#region Event handlers

		private void menuNew_Click(object sender, EventArgs e)
		{
			Forms.formContact form = new MailClient.UI.Forms.formContact(Folder);
			form.Show();
		}

		private void SendMail()
		{
			ContactItem contact = CurrentItem;

			// CurrentItem only decides whether to act, and the recipients come from the whole
			// selection.
			if (contact != null)
			{
				StringBuilder builder = new StringBuilder();

				foreach (ContactItem item in SelectedContacts)
				{
					if (item.PrimaryEmail != null)
					{
						// Each address is followed by ';', so a@x and b@y give "a@x;b@y;".
						builder.AppendFormat("{0};", item.PrimaryEmail.Email);
					}
				}

				// The trailing ';' is cut, giving "a@x;b@y". If no selected contact has an email,
				// the form still opens with an empty recipient.
				string recipient = (builder.Length > 0 ? builder.ToString(0, builder.Length - 1) : string.Empty);
				Forms.formSendMail form = Forms.formSendMail.CreateNew(recipient);
				form.Show();
			}
		}

		private void menuDelete_Click(object sender, EventArgs e)
		{
			DeleteContact();
		}

		private void menuProperties_Click(object sender, EventArgs e)
		{
			ShowContactProperties();
		}

		#endregion

		private void DeleteContact()
		{
			if (SelectedItemsCount > 0)
			{
				string question;
				string caption;

				if (SelectedItemsCount == 1)
				{
					// A single contact is named in the question, while several are given by count.
					question = String.Format(Resources.UI.Controls_base.AreYouSureYouWantToDeleteContact, CurrentItem.Name.DisplayName);
					caption = Resources.UI.Controls_base.DeleteContact;
				}
				else
				{
					question = String.Format(Resources.UI.Controls_base.AreYouSureYouWantToDeleteContacts, SelectedItemsCount);
					caption = Resources.UI.Controls_base.DeleteContactS;
				}

				if (MessageBox.Show(question, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// The selection is copied into a new list first, so RemoveRange gets a fixed
					// set taken before any item is removed.
					Folder.Items.RemoveRange(new System.Collections.Generic.List<ContactItem>(SelectedContacts));
				}
			}
		}
	}
}

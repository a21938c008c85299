/*
 * Turns contacts into print blocks for the base preview, one block per contact. Each block has the
 * caption first, then labelled lines, and AddLine drops any empty value; phones and addresses are
 * labelled by their purpose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MailClient.Contact;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Forms.PrintingForms
{
	/// <summary>
	/// The print preview of contacts: name, company, e-mail addresses, phones, addresses and
	/// notes of each.
	/// </summary>
	public class FormContactPrintPreview : ItemPrintPreview
	{
		public FormContactPrintPreview()
		{
			this.Text = "Print contacts";
		}

		/// <summary>
		/// The contacts to print.
		/// </summary>
		public IEnumerable<ContactItem> Contacts
		{
			set
			{
				List<string[]> blocks = new List<string[]>();
				foreach (ContactItem item in value)
				{
					List<string> lines = new List<string>();
					lines.Add(item.Caption);
					AddLine(lines, Resources.UI_base.Company, item.Organization);
					AddLine(lines, Resources.UI_base.JobTitle, item.Title);
					foreach (IContactEmail email in item.Emails)
						AddLine(lines, Resources.UI_base.Email, email.Email.ToDisplayString());
					foreach (IContactTelephone phone in item.Telephones)
						AddLine(lines, purposeName(phone.Purpose), phone.Telephone);
					foreach (IContactAddress address in item.Addresses)
						AddLine(lines, purposeName(address.Purpose), String.Join(", ", new string[] { address.Street, address.Zip + " " + address.City, address.County, address.Country }.Where(part => !String.IsNullOrWhiteSpace(part))));
					AddLine(lines, Resources.UI_base.Comment, item.Comment);
					blocks.Add(lines.ToArray());
				}
				// Replaces any blocks set before.
				SetBlocks(blocks);
			}
		}

		/// <summary>
		/// "WORK_1" reads "Work".
		/// </summary>
		private static string purposeName(string purpose)
		{
			string name = (purpose ?? String.Empty).Split('_')[0];
			// Only the part before the first '_' is kept, and its first letter is left as it is:
			// "hOME" gives "home", and null gives an empty label.
			return name.Length == 0 ? name : name.Substring(0, 1) + name.Substring(1).ToLowerInvariant();
		}
	}
}

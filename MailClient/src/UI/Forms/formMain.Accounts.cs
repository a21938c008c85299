/*
 * Rebuilds the accounts menu each time it opens, from the local accounts at that moment, so added
 * or removed accounts show up without further wiring; the default local account and accounts that
 * are not mail accounts get no entry.
 */
using System;
using System.Windows.Forms;
using MailClient.Accounts;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The accounts menu of the main window: one item for each mail account, which opens its
	/// settings, and the accounts window.
	/// </summary>
	public partial class formMain
	{
		partial void InitializeAccounts()
		{
			// An empty placeholder makes the item a drop-down, so it can open and raise
			// DropDownOpening, which clears it.
			menuItem_DataAccounts.DropDownItems.Add(new ToolStripMenuItem());
			menuItem_DataAccounts.DropDownOpening += menuItem_DataAccounts_DropDownOpening;
		}

		private void menuItem_DataAccounts_DropDownOpening(object sender, EventArgs e)
		{
			menuItem_DataAccounts.DropDownItems.Clear();
			foreach (IAccount account in Program.AccountManager.LocalAccounts)
			{
				MailAccount mailAccount = account as MailAccount;
				if (mailAccount == null || mailAccount == Program.AccountManager.DefaultLocalAccount)
					continue;
				// mailAccount is declared inside the loop, so each item's delegate keeps its own
				// account.
				menuItem_DataAccounts.DropDownItems.Add(new ToolStripMenuItem(mailAccount.ToString(), null, delegate
				{
					using (formMailAccountDetail form = new formMailAccountDetail(mailAccount))
						form.ShowDialog(this);
				}));
			}
			menuItem_DataAccounts.DropDownItems.Add(new ToolStripSeparator());
			menuItem_DataAccounts.DropDownItems.Add(new ToolStripMenuItem("&Manage accounts...", null, delegate { formAccounts.ShowAccountProperties(null); }));
			menuItem_DataAccounts.Enabled = true;
		}
	}
}

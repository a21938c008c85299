using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Filters.UserRules;
using MailClient.Storage;
using MailClient.Storage.Application;
using RuleInvocation = MailClient.Filters.UserRules.Rule.RuleInvocation;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The links of the rule preview: each asks for the value of one part of the rule.
	/// </summary>
	public partial class wizardRule
	{
		private const string LinkPrefix = "wizardrule://";

		/// <summary>
		/// A link names the UIRule field of a condition, action or exception
		/// ("wizardrule://wordsInSubject"); its value is the field with "Data" after the name.
		/// "invocation" switches between received and sent messages. Lists are written as one
		/// line, separated by semicolons.
		/// </summary>
		private void previewLinkClicked(string url)
		{
			if (!url.StartsWith(LinkPrefix, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			string name = url.Substring(LinkPrefix.Length).TrimEnd('/');
			bool changed;

			switch (name)
			{
				case "invocation":
					this.composedRule.invocation = this.composedRule.invocation == RuleInvocation.OnReceive ? RuleInvocation.OnSend : RuleInvocation.OnReceive;
					changed = true;
					break;

				case "moveToFolder":
					changed = this.AskForFolder(ref this.composedRule.moveToFolderData);
					break;

				case "moveCopyToFolder":
					changed = this.AskForFolder(ref this.composedRule.moveCopyToFolderData);
					break;

				case "usingAccount":
					changed = this.AskForAccount();
					break;

				case "withSize":
					changed = this.AskForSize(ref this.composedRule.withSizeMin, ref this.composedRule.withSizeMax);
					break;

				case "unlessWithSize":
					changed = this.AskForSize(ref this.composedRule.unlessWithSizeMin, ref this.composedRule.unlessWithSizeMax);
					break;

				default:
					changed = this.AskForData(name);
					break;
			}

			if (changed)
			{
				this.composedRule.dataEntered = true;
				this.PreviewRule();
			}
		}

		private bool AskForFolder(ref string path)
		{
			Folder selected = string.IsNullOrEmpty(path) ? null : Folder.GetFolder(path);

			using (formSelectFolder form = new formSelectFolder(selected, FolderType.Mail, false, false))
			{
				if (form.ShowDialog(this) != DialogResult.OK || form.SelectedFolder == null)
				{
					return false;
				}

				path = form.SelectedFolder.Path;
				return true;
			}
		}

		/// <summary>
		/// Sizes in kilobytes, "10-100".
		/// </summary>
		private bool AskForSize(ref int min, ref int max)
		{
			string value = min == -1 || max == -1 ? string.Empty : min.ToString(CultureInfo.InvariantCulture) + "-" + max.ToString(CultureInfo.InvariantCulture);
			string result = this.AskForText(Resources.UI.Forms.RuleConditionSize, value);
			string[] bounds = result == null ? null : result.Split('-');

			if (bounds == null || bounds.Length != 2 ||
				!int.TryParse(bounds[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int newMin) ||
				!int.TryParse(bounds[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int newMax))
			{
				return false;
			}

			min = newMin;
			max = newMax;
			return true;
		}

		/// <summary>
		/// The mail accounts are offered by name and kind; the rule keeps the configuration UID.
		/// </summary>
		private bool AskForAccount()
		{
			using (Form form = new Form())
			{
				ComboBox accounts = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 12), Width = 300 };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 44) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 44) };

				foreach (IAccount account in Program.AccountManager.LocalAccounts)
				{
					if (account is MailAccount)
					{
						UIImportAccount item = new UIImportAccount(account);
						accounts.Items.Add(item);

						if (account.Configuration.ConfigurationUID == this.composedRule.usingAccountData)
						{
							accounts.SelectedItem = item;
						}
					}
				}

				form.Text = Resources.UI.Forms.RuleConditionAccount;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(324, 80);
				form.MinimizeBox = form.MaximizeBox = false;
				form.Controls.AddRange(new Control[] { accounts, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				if (form.ShowDialog(this) != DialogResult.OK || accounts.SelectedItem == null)
				{
					return false;
				}

				this.composedRule.usingAccountData = ((UIImportAccount)accounts.SelectedItem).Account.Configuration.ConfigurationUID;
				return true;
			}
		}

		/// <summary>
		/// The words, people, header lines or text of a part of the rule, by its field name.
		/// </summary>
		private bool AskForData(string name)
		{
			FieldInfo field = typeof(UIRule).GetField(name + "Data");

			if (field == null || (field.FieldType != typeof(string[]) && field.FieldType != typeof(string)))
			{
				return false;
			}

			object value = field.GetValue(this.composedRule);
			string text = value is string[] list ? string.Join("; ", list) : (string)value;
			string result = this.AskForText(name, text);

			if (result == null)
			{
				return false;
			}

			if (field.FieldType == typeof(string))
			{
				field.SetValue(this.composedRule, result.Length == 0 ? null : result);
			}
			else
			{
				List<string> items = new List<string>();

				foreach (string item in result.Split(';'))
				{
					if (item.Trim().Length > 0)
					{
						items.Add(item.Trim());
					}
				}

				field.SetValue(this.composedRule, items.ToArray());
			}

			return true;
		}

		/// <summary>
		/// Null when the user cancelled.
		/// </summary>
		private string AskForText(string prompt, string value)
		{
			using (FormInputBox form = new FormInputBox(this.Text, prompt, value))
			{
				return form.ShowDialog(this) == DialogResult.OK ? form.Result : null;
			}
		}

		/// <summary>
		/// The account with the configuration UID, or null.
		/// </summary>
		private static IAccount GetAccountById(string configurationUid)
		{
			return int.TryParse(configurationUid, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) ? Program.AccountManager.LocalAccounts.GetAccountById(id) : null;
		}

		/// <summary>
		/// Rules keep the names of categories as they were chosen.
		/// </summary>
		private static string LocalizeCategoryName(string category)
		{
			return category;
		}

		/// <summary>
		/// Hands out one StringBuilder at a time for building the preview.
		/// </summary>
		private static class StringBuilderCache
		{
			[ThreadStatic]
			private static StringBuilder cached;

			public static StringBuilder Acquire()
			{
				StringBuilder builder = cached ?? new StringBuilder();
				cached = null;
				builder.Clear();
				return builder;
			}

			public static void Release(StringBuilder builder)
			{
				cached = builder;
			}

			public static string GetStringAndRelease(StringBuilder builder)
			{
				string result = builder.ToString();
				Release(builder);
				return result;
			}
		}
	}
}

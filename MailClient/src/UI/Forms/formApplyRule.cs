using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Filters.UserRules;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Runs the checked rules over every message of the folders, now: a rule's actions (move,
	/// flag, ...) are done as they are when a message arrives, and a message that the rules
	/// delete goes to the trash (or away for good when a rule says so).
	/// </summary>
	public class formApplyRule : Form
	{
		private readonly Folder[] folders;

		private Label labelRules;
		private CheckedListBox listRules;
		private Label labelFolders;
		private Button buttonApply;
		private Button buttonCancel;

		public formApplyRule(Folder[] folders)
		{
			InitializeComponent();

			this.folders = folders;
			List<string> names = new List<string>();
			foreach (Folder folder in folders)
				names.Add(folder.DisplayName);
			labelFolders.Text = "In: " + String.Join("; ", names.ToArray());

			foreach (Rule rule in RuleManager.Instance.GetRules())
				listRules.Items.Add(rule, false);
		}

		/// <summary>
		/// Runs the checked rules, in their order, over the messages of the folders. The first
		/// rule that does not keep a message decides; a later rule can only make a delete
		/// permanent, and a rule that stops processing skips the rules after it.
		/// </summary>
		private void applyCheckedRules()
		{
			List<Rule> rules = new List<Rule>();
			foreach (object item in listRules.CheckedItems)
				rules.Add((Rule)item);

			foreach (Folder folder in folders)
			{
				List<MailItem> toTrash = new List<MailItem>();
				List<MailItem> toRemove = new List<MailItem>();

				// The rules may move messages, so they run over a copy of the list.
				foreach (MailItem mail in new List<MailItem>(folder.MailItems))
				{
					Rule.RuleAction action = Rule.RuleAction.Keep;
					foreach (Rule rule in rules)
					{
						Rule.RuleResult result = rule.Execute(mail);
						if (action == Rule.RuleAction.Keep && result.Action != Rule.RuleAction.Keep)
							action = result.Action;
						else if (action == Rule.RuleAction.Delete && result.Action == Rule.RuleAction.DeletePermanent)
							action = result.Action;
						if (result.TerminateProcessing)
							break;
					}

					if (action == Rule.RuleAction.Delete)
						toTrash.Add(mail);
					else if (action == Rule.RuleAction.DeletePermanent)
						toRemove.Add(mail);
				}

				if (toTrash.Count > 0)
					folder.MailItems.MoveToTrashRange(toTrash);
				if (toRemove.Count > 0)
					folder.MailItems.RemoveRange(toRemove);
			}
		}

		private void buttonApply_Click(object sender, EventArgs e)
		{
			if (listRules.CheckedItems.Count == 0)
			{
				this.DialogResult = DialogResult.None;
				return;
			}

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				applyCheckedRules();
			}
			catch (MailExceptions.OperationException ex)
			{
				MessageBox.Show(this, ex.Message, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.labelRules = new Label();
			this.listRules = new CheckedListBox();
			this.labelFolders = new Label();
			this.buttonApply = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelRules.AutoSize = true;
			this.labelRules.Location = new Point(12, 12);
			this.labelRules.Name = "labelRules";
			this.labelRules.Text = "&Rules to apply:";

			this.listRules.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.listRules.CheckOnClick = true;
			this.listRules.IntegralHeight = false;
			this.listRules.Location = new Point(12, 32);
			this.listRules.Size = new Size(336, 200);
			this.listRules.Name = "listRules";

			this.labelFolders.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			this.labelFolders.AutoEllipsis = true;
			this.labelFolders.Location = new Point(12, 240);
			this.labelFolders.Size = new Size(336, 18);
			this.labelFolders.Name = "labelFolders";

			this.buttonApply.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonApply.Location = new Point(192, 266);
			this.buttonApply.Size = new Size(75, 23);
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Text = "&Apply";
			this.buttonApply.Click += buttonApply_Click;

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(273, 266);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonApply;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(360, 301);
			this.Controls.Add(this.labelRules);
			this.Controls.Add(this.listRules);
			this.Controls.Add(this.labelFolders);
			this.Controls.Add(this.buttonApply);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "formApplyRule";
			this.Text = "Apply rules";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

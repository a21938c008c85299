/*
 * Edits the mail rules of RuleManager. Every change reloads the whole list through fillRules,
 * which selects a rule again and sets which buttons are enabled. Rules changed in the non-modal
 * wizard are picked up when the wizard closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Filters.UserRules;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The mail rules (RuleManager) in the order they run: New and Edit open the rule wizard,
	/// which checks that a rule has an action; Delete removes a rule, Up and Down move it to run
	/// before or after its neighbour.
	/// </summary>
	public class FormRuleManager : Form
	{
		private ListBox listRules;
		private Button buttonNew;
		private Button buttonEdit;
		private Button buttonDelete;
		private Button buttonUp;
		private Button buttonDown;
		private Button buttonClose;

		public FormRuleManager()
		{
			InitializeComponent();
			fillRules(null);
		}

		private Rule selectedRule
		{
			get { return listRules.SelectedItem as Rule; }
		}

		/// <summary>
		/// Lists the rules again, the rule given selected.
		/// </summary>
		private void fillRules(Rule selected)
		{
			listRules.Items.Clear();
			foreach (Rule rule in RuleManager.Instance.GetRules())
				listRules.Items.Add(rule);
			// The rule is found among the new items by Equals; null leaves nothing selected.
			listRules.SelectedItem = selected;
			// Called directly so the buttons match the new list even when the selection event does
			// not fire.
			listRules_SelectedIndexChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Opens the wizard on the rule (a new one when null); the wizard is not modal, so the
		/// rules are listed again when it closes.
		/// </summary>
		private void showWizard(Rule rule)
		{
			try
			{
				wizardRule.ShowWizard(this, rule, null);
			}
			catch (InvalidOperationException ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Removing before adding keeps a single handler on a wizard that an earlier call
			// already hooked.
			foreach (Form wizard in OwnedForms)
			{
				wizard.FormClosed -= wizard_FormClosed;
				wizard.FormClosed += wizard_FormClosed;
			}
		}

		private void wizard_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Whatever rule is selected now stays selected after the reload.
			fillRules(selectedRule);
		}

		private void listRules_SelectedIndexChanged(object sender, EventArgs e)
		{
			int index = listRules.SelectedIndex;
			// With three rules, index 0 disables Up and index 2 disables Down; no selection (-1)
			// disables all four.
			buttonEdit.Enabled = buttonDelete.Enabled = index >= 0;
			buttonUp.Enabled = index > 0;
			buttonDown.Enabled = index >= 0 && index < listRules.Items.Count - 1;
		}

		private void buttonNew_Click(object sender, EventArgs e)
		{
			showWizard(null);
		}

		private void buttonEdit_Click(object sender, EventArgs e)
		{
			// Needed because a double click on the list also lands here, possibly with no rule
			// selected.
			if (selectedRule != null)
				showWizard(selectedRule);
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			Rule rule = selectedRule;
			if (rule != null && MessageBox.Show(this, string.Format(Resources.UI.Controls_base.AreYouSureYouWantToDelete, rule.Name), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				RuleManager.Instance.DeleteRule(rule);
				fillRules(null);
			}
		}

		private void buttonUp_Click(object sender, EventArgs e)
		{
			RuleManager.Instance.IncreaseRuleOrder(selectedRule);
			// selectedRule is read again from the list, which still holds the old items, so the
			// same rule stays selected.
			fillRules(selectedRule);
		}

		private void buttonDown_Click(object sender, EventArgs e)
		{
			RuleManager.Instance.DecreaseRuleOrder(selectedRule);
			fillRules(selectedRule);
		}

		private void InitializeComponent()
		{
			this.listRules = new ListBox();
			this.buttonNew = new Button();
			this.buttonEdit = new Button();
			this.buttonDelete = new Button();
			this.buttonUp = new Button();
			this.buttonDown = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();

			this.listRules.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.listRules.IntegralHeight = false;
			this.listRules.Location = new Point(12, 12);
			this.listRules.Size = new Size(360, 238);
			this.listRules.Name = "listRules";
			this.listRules.SelectedIndexChanged += listRules_SelectedIndexChanged;
			this.listRules.DoubleClick += buttonEdit_Click;

			Button[] buttons = { this.buttonNew, this.buttonEdit, this.buttonDelete, this.buttonUp, this.buttonDown };
			string[] names = { "buttonNew", "buttonEdit", "buttonDelete", "buttonUp", "buttonDown" };
			string[] texts = { "&New...", "&Edit...", "&Delete", "&Up", "Do&wn" };
			EventHandler[] clicks = { buttonNew_Click, buttonEdit_Click, buttonDelete_Click, buttonUp_Click, buttonDown_Click };
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].Anchor = AnchorStyles.Top | AnchorStyles.Right;
				buttons[i].Location = new Point(384, 12 + i * 29 + (i >= 3 ? 12 : 0));
				buttons[i].Size = new Size(88, 23);
				buttons[i].Name = names[i];
				buttons[i].Text = texts[i];
				buttons[i].Click += clicks[i];
				this.Controls.Add(buttons[i]);
			}

			this.buttonClose.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonClose.DialogResult = DialogResult.Cancel;
			this.buttonClose.Location = new Point(384, 227);
			this.buttonClose.Size = new Size(88, 23);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Text = "Close";

			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(484, 262);
			this.Controls.Add(this.listRules);
			this.Controls.Add(this.buttonClose);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "FormRuleManager";
			this.Text = "Rules";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

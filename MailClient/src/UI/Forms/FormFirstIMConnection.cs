/*
 * Yes/No question naming a Jabber account. Each button's DialogResult closes the dialog, Enter
 * answers Yes and Escape answers No, and the caller treats Yes as the choice to import the
 * contacts.
 */
using System.Drawing;
using System.Windows.Forms;

using MailClient.Jabber;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Shown when a Jabber account has connected and read its contact list for the first time:
	/// asks whether to import the contacts into the address book. Yes means import.
	/// </summary>
	public class FormFirstIMConnection : Form
	{
		private Label labelQuestion;
		private Button buttonYes;
		private Button buttonNo;

		public FormFirstIMConnection(JabberAccount account)
		{
			InitializeComponent();
			this.labelQuestion.Text = string.Format(
				"The account {0} is connected for the first time. Do you want to import its contacts into your address book?",
				account.Configuration.AccountName);
		}

		private void InitializeComponent()
		{
			this.labelQuestion = new Label();
			this.buttonYes = new Button();
			this.buttonNo = new Button();
			this.SuspendLayout();

			this.labelQuestion.Location = new Point(12, 12);
			this.labelQuestion.Size = new Size(336, 48);

			this.buttonYes.Text = "Yes";
			this.buttonYes.DialogResult = DialogResult.Yes;
			this.buttonYes.Location = new Point(192, 70);
			this.buttonYes.Size = new Size(75, 23);

			this.buttonNo.Text = "No";
			this.buttonNo.DialogResult = DialogResult.No;
			this.buttonNo.Location = new Point(273, 70);
			this.buttonNo.Size = new Size(75, 23);

			this.AcceptButton = this.buttonYes;
			this.CancelButton = this.buttonNo;
			this.ClientSize = new Size(360, 105);
			this.Controls.AddRange(new Control[] { this.labelQuestion, this.buttonYes, this.buttonNo });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Instant messaging";
			this.ResumeLayout(false);
		}
	}
}

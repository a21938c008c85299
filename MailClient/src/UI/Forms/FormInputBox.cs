/*
 * One-line text prompt: OK and Cancel close the dialog with their result, and Enter and Escape
 * press them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Asks for one line of text: a title, a prompt above the box and the text it starts with;
	/// read Result after the dialog closes with OK.
	/// </summary>
	public class FormInputBox : Form
	{
		private Label labelPrompt;
		private TextBox textResult;
		private Button buttonOk;
		private Button buttonCancel;

		public FormInputBox(string title, string prompt, string defaultValue)
		{
			InitializeComponent();

			this.Text = title;
			labelPrompt.Text = prompt;
			// A null start text gives an empty box.
			textResult.Text = defaultValue ?? String.Empty;
		}

		/// <summary>
		/// The text in the box.
		/// </summary>
		public string Result
		{
			// Reads the box directly, so it also returns the typed text after Cancel.
			get { return textResult.Text; }
		}

		private void InitializeComponent()
		{
			this.labelPrompt = new Label();
			this.textResult = new TextBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelPrompt.AutoSize = true;
			this.labelPrompt.Location = new Point(12, 12);
			this.labelPrompt.Name = "labelPrompt";

			this.textResult.Location = new Point(12, 34);
			this.textResult.Size = new Size(316, 20);
			this.textResult.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textResult.Name = "textResult";

			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(172, 66);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Text = "OK";

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(253, 66);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(340, 101);
			this.Controls.Add(this.labelPrompt);
			this.Controls.Add(this.textResult);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "FormInputBox";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

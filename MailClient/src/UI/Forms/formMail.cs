using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// A message in a window of its own, shown as the message pane of the main window shows it;
	/// a stored message can be replied to or forwarded from here.
	/// </summary>
	public class formMail : Form
	{
		private ToolStrip toolStrip;
		private controlMessageDetail messageDetail;
		private readonly IMail mail;

		private formMail(IMail mail)
		{
			this.mail = mail;
			InitializeComponent();
			this.Text = mail.Envelope.Subject ?? String.Empty;
			messageDetail.UpdateMarkInterval();
			// Shown first, so the message pane is visible and starts its read timer.
			this.Shown += delegate { messageDetail.Refresh(mail); };
		}

		/// <summary>
		/// Opens a window that shows the message.
		/// </summary>
		public static formMail ShowMailForm(IMail mail)
		{
			formMail form = new formMail(mail);
			form.Show();
			return form;
		}

		private void InitializeComponent()
		{
			MailItem item = mail as MailItem;
			this.toolStrip = new ToolStrip();
			this.messageDetail = new controlMessageDetail();
			this.SuspendLayout();

			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Items.Add(new ToolStripButton("Reply", null, delegate { formSendMail.CreateReply(item, false).Show(); }));
			this.toolStrip.Items.Add(new ToolStripButton("Reply all", null, delegate { formSendMail.CreateReply(item, true).Show(); }));
			this.toolStrip.Items.Add(new ToolStripButton("Forward", null, delegate { formSendMail.CreateForward(item).Show(); }));
			// Only stored messages have an account to answer from.
			this.toolStrip.Enabled = item != null;

			this.messageDetail.Name = "messageDetail";
			this.messageDetail.Dock = DockStyle.Fill;

			this.Controls.Add(this.messageDetail);
			this.Controls.Add(this.toolStrip);
			this.Name = "formMail";
			this.ClientSize = new Size(700, 520);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Mail;
using MailClient.Resources;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Mail;
using Microsoft.ConsultingServices.HtmlEditor;
using Attachment = MailClient.Mail.Attachment;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The window a message is written in: the account it goes from, its recipients (To, Cc),
	/// subject, text and attached files. Send puts the message into the Outbox of the account and
	/// has the account send it (its SMTP account moves it to Sent); Save keeps it in Drafts, in
	/// place of the draft it was opened from. The Create methods open it for a new message, a
	/// reply, a forward or a draft.
	/// </summary>
	public class formSendMail : Form
	{
		/// <summary>
		/// A file attached to the message: its name, type and content.
		/// </summary>
		private class ComposedAttachment
		{
			public string FileName;
			public string ContentType;
			public byte[] Content;

			public override string ToString()
			{
				return String.Format("{0} ({1})", FileName, Utils.Text.SizeToString(Content.Length));
			}
		}

		private ToolStrip toolStrip;
		private ToolStripButton buttonSend;
		private ToolStripButton buttonSave;
		private ToolStripButton buttonAttach;
		private ToolStripButton buttonRemoveAttachment;
		private ComboBox comboFrom;
		private TextBox textTo;
		private TextBox textCc;
		private TextBox textSubject;
		private ListBox listAttachments;
		private Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl editor;

		private readonly List<ComposedAttachment> attachments = new List<ComposedAttachment>();

		/// <summary>
		/// The stored draft this message was opened from or last saved as; it goes when the
		/// message is saved again or sent.
		/// </summary>
		private MailItem draft;

		/// <summary>
		/// The messages this one replies to or forwards, marked so once it is sent.
		/// </summary>
		private readonly List<MailItem> originals = new List<MailItem>();
		private MailFlags originalsFlag;

		private string inReplyTo;
		private DateTime openedAt = DateTime.UtcNow;

		private formSendMail(MailAccount account)
		{
			InitializeComponent();

			List<MailAccount> accounts = new List<MailAccount>();
			foreach (IAccount item in Program.AccountManager.LocalAccounts)
			{
				MailAccount mailAccount = item as MailAccount;
				if (mailAccount != null && (mailAccount.CanSend || mailAccount == account))
					accounts.Add(mailAccount);
			}
			if (accounts.Count == 0)
				accounts.Add(Program.AccountManager.DefaultLocalAccount);
			comboFrom.Items.AddRange(accounts.ToArray());
			comboFrom.SelectedItem = account != null && accounts.Contains(account) ? account : accounts[0];
		}

		private void InitializeComponent()
		{
			this.toolStrip = new ToolStrip();
			this.buttonSend = new ToolStripButton("Send", Properties.Resources.email, delegate { Send(); });
			this.buttonSave = new ToolStripButton("Save", Properties.Resources.save, delegate { Save(); });
			this.buttonAttach = new ToolStripButton(UI_base.Attachment, Properties.Resources.attachment, delegate { attachFiles(); });
			this.buttonRemoveAttachment = new ToolStripButton("Remove attachment", Properties.Resources.cross, delegate { removeAttachment(); });
			this.comboFrom = new ComboBox();
			this.textTo = new TextBox();
			this.textCc = new TextBox();
			this.textSubject = new TextBox();
			this.listAttachments = new ListBox();
			this.editor = new Microsoft.ConsultingServices.HtmlEditor.HtmlEditorControl();
			TableLayoutPanel fields = new TableLayoutPanel();

			this.SuspendLayout();

			this.buttonSend.Name = "buttonSend";
			this.buttonSave.Name = "buttonSave";
			this.buttonAttach.Name = "buttonAttach";
			this.buttonRemoveAttachment.Name = "buttonRemoveAttachment";
			this.buttonRemoveAttachment.Enabled = false;
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Items.AddRange(new ToolStripItem[] { buttonSend, buttonSave, new ToolStripSeparator(), buttonAttach, buttonRemoveAttachment });

			this.comboFrom.Name = "comboFrom";
			this.comboFrom.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboFrom.Format += comboFrom_Format;
			this.textTo.Name = "textTo";
			this.textCc.Name = "textCc";
			this.textSubject.Name = "textSubject";
			this.textSubject.TextChanged += delegate { updateTitle(); };
			this.listAttachments.Name = "listAttachments";
			this.listAttachments.Height = 48;
			this.listAttachments.Visible = false;
			this.listAttachments.SelectedIndexChanged += delegate { buttonRemoveAttachment.Enabled = listAttachments.SelectedIndex >= 0; };

			fields.Name = "fields";
			fields.Dock = DockStyle.Top;
			fields.AutoSize = true;
			fields.ColumnCount = 2;
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			addField(fields, UI_base.Account, comboFrom);
			addField(fields, UI_base.To, textTo);
			addField(fields, Resources.UI.Controls_base.Cc, textCc);
			addField(fields, UI_base.Subject, textSubject);
			addField(fields, UI_base.Attachment, listAttachments);

			this.editor.Name = "editor";
			this.editor.Dock = DockStyle.Fill;

			this.Controls.Add(this.editor);
			this.Controls.Add(fields);
			this.Controls.Add(this.toolStrip);
			this.Name = "formSendMail";
			this.ClientSize = new Size(640, 480);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
			updateTitle();
		}

		private static void addField(TableLayoutPanel fields, string label, Control control)
		{
			Label text = new Label();
			text.Text = label + ":";
			text.AutoSize = true;
			text.Anchor = AnchorStyles.Left;
			control.Dock = DockStyle.Fill;
			fields.Controls.Add(text, 0, fields.RowCount);
			fields.Controls.Add(control, 1, fields.RowCount);
			fields.RowCount++;
			// The label of the attachments goes and comes with their list.
			control.VisibleChanged += delegate { text.Visible = control.Visible; };
			text.Visible = control.Visible;
		}

		private void comboFrom_Format(object sender, ListControlConvertEventArgs e)
		{
			MailAccount account = e.ListItem as MailAccount;
			if (account != null && !String.IsNullOrEmpty(account.MailConfiguration.Address))
				e.Value = String.Format("{0} <{1}>", account, account.MailConfiguration.Address);
		}

		private void updateTitle()
		{
			this.Text = textSubject.Text.Length > 0 ? textSubject.Text : "New message";
		}

		#region Create

		/// <summary>
		/// A new message to the recipients: a "mailto:" URL (with subject, cc, bcc and body
		/// fields) or addresses separated by ';' or ','.
		/// </summary>
		public static formSendMail CreateNew(string mailto)
		{
			return CreateNew(mailto, null);
		}

		/// <summary>
		/// A new message to the recipients from the account.
		/// </summary>
		public static formSendMail CreateNew(string mailto, MailAccount account)
		{
			formSendMail form = new formSendMail(account);
			form.applyMailto(mailto ?? String.Empty);
			form.addSignature(form.Account.MailConfiguration.SignatureForNew, false);
			return form;
		}

		/// <summary>
		/// A reply to the sender of the message (its Reply-To, else From), with all its other
		/// recipients but the account itself when replyAll is set. The text is quoted.
		/// </summary>
		public static formSendMail CreateReply(MailItem mail, bool replyAll)
		{
			MailAccount account = mail.Account == null ? null : Utils.Accounts.GetBindingMailAccount(mail.Account);
			formSendMail form = new formSendMail(account);
			IMailEnvelope envelope = mail.Envelope;

			MailAddressCollection to = new MailAddressCollection();
			MailAddress sender = envelope.ReplyTo ?? envelope.From;
			if (sender != null)
				to.Add(sender);
			MailAddressCollection cc = new MailAddressCollection();
			if (replyAll)
			{
				string own = form.Account.MailConfiguration.Address;
				foreach (MailAddress address in envelope.To)
				{
					if (!String.Equals(address.Address, own, StringComparison.OrdinalIgnoreCase) && (sender == null || !String.Equals(address.Address, sender.Address, StringComparison.OrdinalIgnoreCase)))
						to.Add(address);
				}
				foreach (MailAddress address in envelope.CC)
				{
					if (!String.Equals(address.Address, own, StringComparison.OrdinalIgnoreCase))
						cc.Add(address);
				}
			}
			form.textTo.Text = joinAddresses(to);
			form.textCc.Text = joinAddresses(cc);
			form.textSubject.Text = prefixSubject("Re: ", envelope.Subject);
			form.inReplyTo = envelope.MessageId;

			StringBuilder text = new StringBuilder();
			text.AppendLine();
			text.AppendLine();
			text.AppendFormat("{0} {1}:", envelope.OriginationDate.ToLocalTime(), sender);
			text.AppendLine();
			foreach (string line in GetText(mail).Replace("\r\n", "\n").Split('\n'))
				text.Append("> ").AppendLine(line);
			form.editor.InnerText = text.ToString();
			form.addSignature(form.Account.MailConfiguration.SignatureForReplies, true);

			form.originals.Add(mail);
			form.originalsFlag = MailFlags.RepliedTo;
			return form;
		}

		/// <summary>
		/// The message forwarded: its header and text in the body, its attachments attached.
		/// </summary>
		public static formSendMail CreateForward(MailItem mail)
		{
			return CreateForwardMultiple(new MailItem[] { mail });
		}

		/// <summary>
		/// The messages forwarded in one message, one after another.
		/// </summary>
		public static formSendMail CreateForwardMultiple(IList<MailItem> mails)
		{
			MailAccount account = mails.Count > 0 && mails[0].Account != null ? Utils.Accounts.GetBindingMailAccount(mails[0].Account) : null;
			formSendMail form = new formSendMail(account);
			StringBuilder text = new StringBuilder();
			foreach (MailItem mail in mails)
			{
				text.AppendLine();
				text.AppendLine("-------- Forwarded message --------");
				text.Append(CommonOperations.GetTextRepresentation(mail));
				text.AppendLine(GetText(mail));
				form.addAttachments(mail);
				form.originals.Add(mail);
			}
			if (mails.Count == 1)
				form.textSubject.Text = prefixSubject("Fw: ", mails[0].Envelope.Subject);
			form.editor.InnerText = text.ToString();
			form.addSignature(form.Account.MailConfiguration.SignatureForForwards, true);
			form.originalsFlag = MailFlags.Forwarded;
			return form;
		}

		/// <summary>
		/// The draft, to be written on; saving or sending it replaces it.
		/// </summary>
		public static formSendMail CreateDraft(MailItem draft)
		{
			MailAccount account = draft.Account == null ? null : Utils.Accounts.GetBindingMailAccount(draft.Account);
			formSendMail form = new formSendMail(account);
			IMailEnvelope envelope = draft.Envelope;
			form.textTo.Text = joinAddresses(envelope.To);
			form.textCc.Text = joinAddresses(envelope.CC);
			form.textSubject.Text = envelope.Subject ?? String.Empty;
			form.inReplyTo = envelope.InReplyTo;
			form.editor.InnerText = GetText(draft);
			form.addAttachments(draft);
			form.draft = draft;
			return form;
		}

		/// <summary>
		/// Puts the signature the account has chosen for this kind of message (Options,
		/// Signatures) under the place the text is written: after the text of a new message, above
		/// the quoted or forwarded text of a reply or a forward.
		/// </summary>
		private void addSignature(Signature signature, bool aboveText)
		{
			if (signature == null)
				return;
			string lines = Environment.NewLine + Environment.NewLine;
			editor.InnerText = aboveText ? lines + signature.PlainTextBody + editor.InnerText : editor.InnerText + lines + signature.PlainTextBody;
		}

		private void applyMailto(string mailto)
		{
			string value = mailto.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? mailto.Substring(7) : mailto;
			string query = null;
			int question = value.IndexOf('?');
			if (question >= 0)
			{
				query = value.Substring(question + 1);
				value = value.Substring(0, question);
			}
			textTo.Text = Uri.UnescapeDataString(value);
			if (query == null)
				return;

			foreach (string field in query.Split('&'))
			{
				int equals = field.IndexOf('=');
				if (equals < 0)
					continue;
				string fieldValue = Uri.UnescapeDataString(field.Substring(equals + 1).Replace('+', ' '));
				switch (field.Substring(0, equals).ToLowerInvariant())
				{
					case "to":
						textTo.Text = textTo.Text.Length > 0 ? textTo.Text + ", " + fieldValue : fieldValue;
						break;
					case "cc":
						textCc.Text = fieldValue;
						break;
					case "subject":
						textSubject.Text = fieldValue;
						break;
					case "body":
						editor.InnerText = fieldValue.Replace("\r\n", "\n").Replace("\n", "\r\n");
						break;
				}
			}
		}

		private static string prefixSubject(string prefix, string subject)
		{
			subject = subject ?? String.Empty;
			return subject.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? subject : prefix + subject;
		}

		private static string joinAddresses(IEnumerable<MailAddress> addresses)
		{
			List<string> list = new List<string>();
			if (addresses != null)
				foreach (MailAddress address in addresses)
					list.Add(address.ToDisplayString());
			return String.Join(", ", list.ToArray());
		}

		/// <summary>
		/// The text of a message: its first plain text part, else its first HTML part as text.
		/// </summary>
		public static string GetText(IMail mail)
		{
			IMimePart part = findTextPart(mail.MimeStructure, "text/plain") ?? findTextPart(mail.MimeStructure, "text/html");
			if (part == null)
				return String.Empty;

			byte[] content;
			using (Stream stream = part.ContentStream)
			using (MemoryStream buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				content = buffer.ToArray();
			}
			string text = CharsetEncoding.GetEncoding(part.ContentType.CharSet, content).GetString(content);
			return part.ContentType.MediaType == "text/html" ? Utils.Text.MakePlainText(text) : text;
		}

		private static IMimePart findTextPart(IMimePart part, string mediaType)
		{
			if (part.ContentType.Type == "multipart")
			{
				foreach (IMimePart subpart in part.Subparts)
				{
					IMimePart found = findTextPart(subpart, mediaType);
					if (found != null)
						return found;
				}
				return null;
			}
			bool attached = part.ContentDisposition != null && !part.ContentDisposition.Inline;
			return !attached && part.ContentType.MediaType == mediaType ? part : null;
		}

		#endregion

		#region Attachments

		private void addAttachments(IMail mail)
		{
			foreach (Attachment attachment in new MailView(mail).Attachments)
			{
				using (Stream stream = attachment.MimePart.ContentStream)
				using (MemoryStream buffer = new MemoryStream())
				{
					stream.CopyTo(buffer);
					addAttachment(attachment.FileName, attachment.ContentType, buffer.ToArray());
				}
			}
		}

		private void addAttachment(string fileName, string contentType, byte[] content)
		{
			ComposedAttachment attachment = new ComposedAttachment();
			attachment.FileName = fileName;
			attachment.ContentType = contentType;
			attachment.Content = content;
			attachments.Add(attachment);
			listAttachments.Items.Add(attachment);
			listAttachments.Visible = true;
		}

		/// <summary>
		/// Attaches a file to the message.
		/// </summary>
		public void AttachFile(string path)
		{
			addAttachment(Path.GetFileName(path), MimeKit.MimeTypes.GetMimeType(path), File.ReadAllBytes(path));
		}

		private void attachFiles()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Multiselect = true;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					foreach (string file in dialog.FileNames)
						AttachFile(file);
			}
		}

		private void removeAttachment()
		{
			ComposedAttachment attachment = listAttachments.SelectedItem as ComposedAttachment;
			if (attachment == null)
				return;
			attachments.Remove(attachment);
			listAttachments.Items.Remove(attachment);
			listAttachments.Visible = attachments.Count > 0;
		}

		#endregion

		#region Send and save

		/// <summary>
		/// The account the message goes from.
		/// </summary>
		public MailAccount Account
		{
			get { return (MailAccount)comboFrom.SelectedItem; }
		}

		/// <summary>
		/// Puts the message into the Outbox of the account, has the account send what waits there
		/// and closes the window. Without a recipient it says so and the window stays open.
		/// </summary>
		public void Send()
		{
			if (parseAddresses(textTo.Text).Count + parseAddresses(textCc.Text).Count == 0)
			{
				MessageBox.Show(this, "Enter at least one recipient in To or Cc.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				textTo.Focus();
				return;
			}
			MailAccount account = Account;
			MailItem item = compose(account, MailType.Outbox);
			account.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Add(item);
			removeDraft();
			foreach (MailItem original in originals)
				original.Flags |= originalsFlag;
			account.SendAsync();
			Close();
		}

		/// <summary>
		/// Keeps the message in the Drafts folder of the account, in place of its earlier draft.
		/// </summary>
		public void Save()
		{
			MailAccount account = Account;
			MailItem item = compose(account, MailType.Draft);
			account.GetSpecialFolder(SpecialFolderType.Draft).MailItems.Add(item);
			removeDraft();
			draft = item;
		}

		private void removeDraft()
		{
			if (draft != null && draft.Folder != null)
				draft.Folder.MailItems.Remove(draft);
			draft = null;
		}

		/// <summary>
		/// The message as it stands: a plain text part in UTF-8, in a multipart/mixed with a part
		/// for each attached file when there are any.
		/// </summary>
		private MailItem compose(MailAccount account, MailType type)
		{
			MailAddress from = account.MailConfiguration.EmailAddress;
			MailEnvelope envelope = new MailEnvelope(DateTime.Now, textSubject.Text, from, from, from,
				parseAddresses(textTo.Text), parseAddresses(textCc.Text), new MailAddressCollection(), inReplyTo, null, MailImportance.Normal);

			MailComposer.MimePart textPart = new MailComposer.MimePart(Encoding.UTF8.GetBytes(editor.InnerText));
			textPart.MediaType = "text/plain";
			textPart.CharSet = "utf-8";
			textPart.ContentTransferEncoding = ContentTransferEncoding.QuotedPrintable;

			MailComposer.MimePart root = textPart;
			if (attachments.Count > 0)
			{
				root = new MailComposer.MimePart(Stream.Null);
				root.MediaType = "multipart/mixed";
				root.Subparts.Add(textPart);
				foreach (ComposedAttachment attachment in attachments)
				{
					MailComposer.MimePart part = new MailComposer.MimePart(attachment.Content);
					part.MediaType = attachment.ContentType;
					part.Name = attachment.FileName;
					part.ContentTransferEncoding = ContentTransferEncoding.Base64;
					part.ContentDisposition = new ContentDisposition("attachment");
					part.ContentDisposition.FileName = attachment.FileName;
					root.Subparts.Add(part);
				}
			}

			MailItem item = new MailItem(new MailComposer(envelope, root), account, type, DateTime.UtcNow, 0, DateTime.UtcNow - openedAt, null, null, null);
			item.Flags |= MailFlags.HasBeenRead;
			return item;
		}

		/// <summary>
		/// Addresses as typed: separated by ',' or ';', each "Name &lt;address&gt;" or an address.
		/// </summary>
		private static MailAddressCollection parseAddresses(string text)
		{
			return MailAddressCollection.FromEncodedString(text.Replace(';', ','));
		}

		#endregion
	}
}

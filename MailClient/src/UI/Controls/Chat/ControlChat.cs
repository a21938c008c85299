/*
 * Shows a chat with one contact and sends the user's messages through one IM account. SetChannel
 * must run first: it stores the account, contact and history that every other method uses, fills
 * the conversation from the stored history, and subscribes to the shared IMManager, whose events
 * add each matching incoming message. Send and Enter both go through send, which sends the
 * message, stores it, shows it and clears the input. Dispose removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Storage.Application.IM;
using MailClient.UI.Forms;

namespace MailClient.UI.Controls.Chat
{
	/// <summary>
	/// A chat with one contact through one IM account: the conversation (the history, then the
	/// messages that arrive) above the box the user writes in; Send (or Enter) sends what was
	/// written, the emoticon button puts an emoticon in at the caret.
	/// </summary>
	public class ControlChat : UserControl
	{
		private TextBox textConversation;
		private Panel panelInput;
		private TextBox textInput;
		private Button buttonEmoticon;
		private Button buttonSend;

		private IIMAccount account;
		private IContactIM contact;
		private IMHistory history;

		public ControlChat()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The box the user writes in.
		/// </summary>
		public TextBox TextBox
		{
			get { return textInput; }
		}

		/// <summary>
		/// Shows the chat with the contact through the account: the history first, then each
		/// message of the contact that arrives.
		/// </summary>
		public void SetChannel(IIMAccount account, IContactIM contact)
		{
			this.account = account;
			this.contact = contact;
			this.history = new IMHistory();

			// Messages are looked up by the contact's IM type and UIN, so they hold both
			// directions of the chat with that contact.
			List<IIMMessage> messages = new List<IIMMessage>(history.FindIMMessages(contact.IMType, contact.SpecificUin));
			// The history comes newest first.
			messages.Reverse();
			textConversation.Clear();
			foreach (IIMMessage message in messages)
				append(message);

			// Removing the handler before adding it keeps calls to SetChannel from adding it
			// twice, so each message is shown once.
			IMManager.Instance.MessageReceived -= IMManager_MessageReceived;
			IMManager.Instance.MessageReceived += IMManager_MessageReceived;
		}

		private void IMManager_MessageReceived(object sender, IMChatEventArgs e)
		{
			// The account is compared by reference, so only this exact account object and this
			// contact's UIN pass.
			if (e.Account == account && e.Message.UserUIN == contact.SpecificUin)
				append(e.Message);
		}

		private void append(IIMMessage message)
		{
			// An outgoing message is shown under the account's own user name; an incoming one
			// under the contact's display name, or the UIN when the display name is null or empty.
			string from = (message.Flags & IMFlags.Outgoing) != 0
				? MailClient.IM.Common.GetDisplayName(account.Configuration.Username ?? string.Empty)
				: (string.IsNullOrEmpty(contact.DisplayName) ? contact.SpecificUin : contact.DisplayName);
			// {0:t} is the short time, so a line looks like "14:05  name: text" followed by a
			// newline.
			textConversation.AppendText(string.Format("{0:t}  {1}: {2}{3}", message.Time, from, message.Message, Environment.NewLine));
		}

		/// <summary>
		/// Sends what was written through the account and keeps it in the history.
		/// </summary>
		private void send()
		{
			// Text with only whitespace is not sent, but a message that passes is sent as typed,
			// spaces included.
			if (account == null || textInput.Text.Trim().Length == 0)
				return;

			IIMMessage message = new IMMessageComposer(account, contact, contact.IMType, contact.SpecificUin, IMFlags.Outgoing,
				MessageType.ChatMessage, DateTime.Now, string.Empty, string.Empty, textInput.Text);
			// The message is sent, then stored, then shown, and the input is cleared only after
			// all three have run.
			account.SendMessage(message);
			history.AddIMMessage(message);
			append(message);
			textInput.Clear();
		}

		private void buttonEmoticon_Click(object sender, EventArgs e)
		{
			using (FormSelectEmoticon form = new FormSelectEmoticon())
			{
				form.StartPosition = FormStartPosition.Manual;
				// The negative Y equal to the form's height puts the dialog just above the button.
				form.Location = buttonEmoticon.PointToScreen(new Point(0, -form.Height));
				// SelectedText replaces the current selection, or inserts at the caret when
				// nothing is selected.
				if (form.ShowDialog(this) == DialogResult.OK && form.SelectedEmoticonText.Length > 0)
					textInput.SelectedText = form.SelectedEmoticonText;
			}
			textInput.Focus();
		}

		private void textInput_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// Suppressing the key press keeps Enter out of the text box, so sending does not
				// also beep.
				e.SuppressKeyPress = true;
				send();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// IMManager.Instance outlives this control, so without this line it would keep the
			// control alive and keep calling append on it.
			if (disposing)
				IMManager.Instance.MessageReceived -= IMManager_MessageReceived;
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.textConversation = new TextBox();
			this.panelInput = new Panel();
			this.textInput = new TextBox();
			this.buttonEmoticon = new Button();
			this.buttonSend = new Button();
			this.panelInput.SuspendLayout();
			this.SuspendLayout();

			this.textConversation.Dock = DockStyle.Fill;
			this.textConversation.Multiline = true;
			this.textConversation.ReadOnly = true;
			this.textConversation.ScrollBars = ScrollBars.Vertical;
			this.textConversation.BackColor = SystemColors.Window;
			this.textConversation.Name = "textConversation";

			this.textInput.Location = new Point(0, 6);
			this.textInput.Size = new Size(290, 20);
			this.textInput.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textInput.Name = "textInput";
			this.textInput.KeyDown += textInput_KeyDown;

			this.buttonEmoticon.Text = ":)";
			this.buttonEmoticon.Location = new Point(296, 4);
			this.buttonEmoticon.Size = new Size(32, 23);
			this.buttonEmoticon.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonEmoticon.Name = "buttonEmoticon";
			this.buttonEmoticon.Click += buttonEmoticon_Click;

			this.buttonSend.Text = "Send";
			this.buttonSend.Location = new Point(334, 4);
			this.buttonSend.Size = new Size(75, 23);
			this.buttonSend.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonSend.Name = "buttonSend";
			this.buttonSend.Click += delegate { send(); };

			this.panelInput.Dock = DockStyle.Bottom;
			this.panelInput.Size = new Size(409, 32);
			this.panelInput.Controls.AddRange(new Control[] { this.textInput, this.buttonEmoticon, this.buttonSend });

			this.Controls.Add(this.textConversation);
			this.Controls.Add(this.panelInput);
			this.Size = new Size(409, 300);
			this.panelInput.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}

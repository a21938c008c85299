using System;
using MailClient.Accounts;
using System.Windows.Forms;
using System.ComponentModel;
using MailClient.Mail;
using MailClient.Storage;
using System.IO;
using System.Drawing;
using MailClient.UI.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Controls
{	
	/// <summary>
	/// Displays a mail message
	/// </summary>
	public class controlMessageDetail : UserControl
	{
		static controlMessageDetail()
		{
			InternetProtocol.InternetSessionRegistry.Register("msg", new InternetProtocol.MsgProtocolHandlerFactory());
			IESoundFix.Fix();
		}

		/// <summary>
		/// Guards the swap of the current message. Refresh holds this lock and then calls
		/// RefreshDocument, which takes it again; Monitor locks are reentrant, so the nested lock
		/// does not block.
		/// </summary>
		private object refreshLock = new object();

		/// <summary>
		/// Number of distinct URLs blocked for the current message; it is shown in the warning
		/// text. Refresh resets it together with attemptedURLs.
		/// </summary>
		private int attemptsCount;
		/// <summary>
		/// URLs already counted for the current message. Repeated requests for the same URL do not
		/// raise attemptsCount again.
		/// </summary>
		private System.Collections.Generic.List<string> attemptedURLs;

		/// <summary>
		/// Message being shown; after Refresh this may be an SMimeDecoder wrapping the original.
		/// currentMailItem still holds the original item for flags and account lookups.
		/// </summary>
		private IMail currentMail;
		private MailItem currentMailItem;
		private MailView view;

		private string messageId;
		/// <summary>
		/// Set when the message body is not available locally. It switches the warning click from
		/// revealing unsafe content to marking the item for download, and it blocks the mark-read
		/// timer.
		/// </summary>
		private bool notDownloadedFlag;
		/// <summary>
		/// When true, internetProtocol_AllowDownload lets every content request through. It is read
		/// from the item flag, set by a contact match on the sender, or set by the warning click.
		/// </summary>
		private bool displayUnsafeContent;

		/// <summary>
		/// One-shot delay before the item is flagged as read; the Tick handler stops it again.
		/// </summary>
		private Timer timerMarkRead;

		/// <summary>
		/// Header stream of the message being checked for a read-receipt request. It is kept so
		/// that Refresh can close it when the user moves to another message.
		/// </summary>
		private volatile System.IO.Stream headerStream;

		/// <summary>
		/// Set when Zoom changes while no document is loaded. The next completed document applies
		/// the zoom and clears the flag.
		/// </summary>
		private bool refreshZoom;

		private WebBrowserDocumentCompletedEventHandler documentCompletedHandler;

		/// <summary>
		/// Document load complete event
		/// </summary>
		public event WebBrowserDocumentCompletedEventHandler DocumentCompleted
		{
			// Synchronized add and remove keep concurrent subscribers from losing each other's
			// handlers. webBrowser_DocumentCompleted raises the combined delegate as its last
			// step.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { documentCompletedHandler = (WebBrowserDocumentCompletedEventHandler)System.Delegate.Combine(documentCompletedHandler, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { documentCompletedHandler = (WebBrowserDocumentCompletedEventHandler)System.Delegate.Remove(documentCompletedHandler, value); }
		}

        /// <summary>
        /// Account bound to the message whose iTIP panels are shown. HandleImipUserAction passes it
        /// on when the user acts on a panel.
        /// </summary>
        private MailAccount iMipMessageAccount;
        /// <summary>
        /// iTIP messages found in the current mail, keyed by lower-cased Uid. HandleImipUserAction
        /// looks them up by the lower-cased host of the itip: URL that was clicked.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, MailClient.Schedule.Itip.ItipMessage> iTipMessages;

        /// <summary>
        /// Command group passed with the find command id to IOleCommandTarget.Exec in find().
        /// </summary>
        private System.Guid cmdGuid = new Guid("ED016940-BD5B-11CF-BA4E-00C04FD70816");
		/// <summary>
		/// Create a new mail message view
		/// </summary>
		public controlMessageDetail()
		{
			// This call is required by the Windows Forms Designer.
			InitializeComponent();

			// AllPaintingInWmPaint skips the separate background erase, which reduces flicker
			// while the browser redraws.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			// Default interval of 5000 ms matches the default of 5 seconds that UpdateMarkInterval
			// reads from the settings.
			timerMarkRead = new Timer();
			timerMarkRead.Interval = 5000;
			timerMarkRead.Tick+=new EventHandler(timerMarkRead_Tick);

            if (!UIUtils.DesignMode)
            {
                // Subscribed only at run time; Dispose removes it under the same condition.
                // Removal works with a new delegate because delegates to the same method on the
                // same target compare equal.
                AccountManager.Instance.OnlineChanged += new EventHandler<OnlineStatusEventArgs>(Instance_OnlineChanged);
            }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Done whether or not disposing is true, so MsgProtocol does not keep serving a
			// message for a control that is gone.
			if (messageId != null)
			{
				InternetProtocol.MsgProtocol.RemoveMessage(messageId);
				messageId = null;
			}

            if (!UIUtils.DesignMode)
            {
                AccountManager.Instance.OnlineChanged -= new EventHandler<OnlineStatusEventArgs>(Instance_OnlineChanged);
            }

            if (disposing && components != null)
			{
				timerMarkRead.Dispose();
				components.Dispose();
			}
			base.Dispose( disposing );			
		}

		/// <summary>
		/// Going online only matters if the current message could not be loaded. The UI is then
		/// reset and the message loaded again through Marshaling.SafeInvoke on this control.
		/// </summary>
		private void Instance_OnlineChanged(object sender, OnlineStatusEventArgs e)
		{
			if (e.Online && this.notDownloadedFlag)
			{
				Marshaling.SafeInvoke(this, new MethodInvoker(delegate
					{
						header.SetWarning(null, null);
						// Blanks the page first; webBrowser_DocumentCompleted ignores about:
						// pages, so this navigation triggers none of the message processing.
						webBrowser.Navigate("about:blank");

						loadingTimer.Enabled = true;

						RefreshDocument();
					}));
			}
		}

		/// <summary>
		/// Gets the mail message currently displayed
		/// </summary>
		[Category("Mail")]
		public IMail CurrentMail
		{
			get { return currentMail; }
		}

		/// <summary>
		/// Gets the html of the mail currently dispayed
		/// </summary>
		public string MessageText
		{
			get { return webBrowser.DocumentText; }
		}

		/// <summary>
		/// Stops the timer first so the read flag is set at most once per start. Refresh restarts
		/// the timer for each unread message.
		/// </summary>
		private void timerMarkRead_Tick(object sender, EventArgs e)
		{
			timerMarkRead.Stop();

			if (currentMailItem != null)
				currentMailItem.Flags |= MailFlags.HasBeenRead;
		}
		
		/// <summary>
		/// Updates the mark read interval from the settings
		/// </summary>
		public void UpdateMarkInterval()
		{
			// The setting is in seconds and defaults to 5. For example, a value of 3 gives an
			// interval of 3000 ms.
			timerMarkRead.Interval = Settings.Settings.Instance.GetIntValue("MarkInterval", 5)*1000;
		}

		private void WarningClick(object sender, EventArgs e)
		{
			if (notDownloadedFlag)
			{
				if (currentMailItem != null) currentMailItem.Flags |= MailFlags.MarkForDownload;
				header.SetWarning(Resources.UI.Controls_base.MessageNotDownloadedAndMarked, null);
			}
			else
			{
				header.SetWarning(null, null);
				if (currentMailItem != null) currentMailItem.Flags |= MailFlags.DisplayUnsafeContent;
				displayUnsafeContent = true;

				if (Settings.Settings.Instance.GetBoolValue("ReadInPlaintext", false))
					webBrowser.Navigate("msg://"+messageId+"/viewable-plain");
				else
					webBrowser.Navigate("msg://" + messageId + "/viewable");
			}
		}

		/// <summary>
		/// Refresh the envelope
		/// </summary>
		public void RefreshEnvelope(bool clearWarning)
		{
			// header may be null while the designer is still building the control. With no mail
			// the header is cleared and hidden rather than left showing the last message.
			if (header != null)
			{
				if (currentMail == null)
				{
					header.Clear();
					header.Visible = false;
				}
				else
				{
					header.LoadMail(currentMail, view, clearWarning);
					header.Visible = true;
				}
			}
		}

		private void RefreshDocument()
		{
			Cursor.Current = Cursors.WaitCursor;

			lock (refreshLock)
			{
				// Cleared here for every load; internetProtocol_Exception sets it again if
				// MsgProtocol reports the body as not downloaded.
				notDownloadedFlag = false;
				if (messageId != null) InternetProtocol.MsgProtocol.RemoveMessage(messageId);
				
				HtmlDocument doc = webBrowser.Document;
				if (doc != null) doc.OpenNew(true);

				// The spinner stays hidden; loadingTimer shows it only if loading is still running
				// 500 ms later.
				controlWaiting.Visible = false;
				loadingTimer.Enabled = true;

				try
				{
					if (currentMail != null)
					{
						messageId = InternetProtocol.MsgProtocol.AddMessage(
							currentMail, view, 
							new InternetProtocol.MsgProtocol.AllowDownloadDelegate(internetProtocol_AllowDownload), 
							new InternetProtocol.MsgProtocol.ExceptionDelegate(internetProtocol_Exception));
						
						if (Settings.Settings.Instance.GetBoolValue("ReadInPlaintext", false))
							webBrowser.Navigate("msg://"+(messageId)+"/viewable-plain");
						else
							webBrowser.Navigate("msg://"+(messageId)+"/viewable");
					}
					else
					{
						messageId = null;
						webBrowser.Navigate("about:blank");
					}
				}
				catch (Exception)
				{
					// Any failure while registering or navigating falls back to a blank page,
					// unless the browser is already being disposed.
					if (!webBrowser.IsDisposed && !webBrowser.Disposing)
						webBrowser.Navigate("about:blank");
				}
			}
			
			Cursor.Current = Cursors.Arrow;
		}
		
		/// <summary>
		/// Asked by MsgProtocol for each content request in the message. It returns true only after
		/// unsafe content has been allowed. Otherwise each new URL raises the count in the warning
		/// (for example, three distinct images give "3"), and false is returned.
		/// </summary>
		private bool internetProtocol_AllowDownload(string url)
		{
			if (displayUnsafeContent) return true;
			if (!attemptedURLs.Contains(url))
			{
				attemptsCount++;
				header.SetWarning(
					string.Format(Resources.UI.Controls_base.AttemptsToViewPossibly, attemptsCount), 
					Resources.UI.Controls_base.ViewBlockedContent);
					
				attemptedURLs.Add(url);
			}
			return false;
		}

		/// <summary>
		/// Only a not-downloaded error for the message still shown sets the flag. Errors for a
		/// message the user has already left are ignored.
		/// </summary>
		private void internetProtocol_Exception(IMail mail, Exception e)
		{
			if (e is MailExceptions.NotDownloadedException)
			{
				if (mail.Equals(currentMail)) notDownloadedFlag = true;
			}
		}

		/// <summary>
		/// Fully refreshes the message view
		/// </summary>
		/// <param name="mail">New mail to display</param>
		public void Refresh(IMail mail)
		{
			// Calling Refresh again with the message already shown does nothing, so the timer, the
			// warning state and the page are kept.
			lock (refreshLock)
			{
				if ((currentMail != null) && (currentMail.Equals(mail)))
					return;

				timerMarkRead.Stop();

				// Closes the stream from a pending read-receipt check for the previous message, so
				// its callback works on a closed stream rather than the new one.
				if (headerStream != null)
				{
					headerStream.Close();
					headerStream = null;
				}

				this.currentMail = mail;
				this.currentMailItem = mail as MailItem;

				notDownloadedFlag = false;
				
				if (mail != null)
				{
					try
					{
						// S/MIME messages are wrapped in a decoder, and the MailView is built from
						// the decoded mail. An IOException here means the body is not available
						// locally.
						if (SMimeDecoder.IsSMime(mail))
							currentMail = new SMimeDecoder(mail);
					}
					catch (IOException)
					{
						notDownloadedFlag = true;
					}

					view = new MailView(currentMail);
				}

				if (currentMailItem!=null)
				{
					displayUnsafeContent = (currentMailItem.Flags & MailFlags.DisplayUnsafeContent) != 0;
					// The contact check runs only if the item flag did not already allow unsafe
					// content. One matching contact for the sender's address is enough; the loop
					// stops at the first.
					if (!displayUnsafeContent && Settings.Settings.Instance.GetBoolValue("DisplayUnsafeContentForContacts",false))
						foreach(ContactItem contact in ContactItem.FindContactByEmail(currentMailItem.Envelope.From.Address))
						{
							displayUnsafeContent = true;
							break;
						}
				}

				// The blocked-URL count and list start fresh for each message.
				attemptsCount = 0;
				attemptedURLs = new System.Collections.Generic.List<string>();
					
				// Header first and document second. RefreshDocument registers the view that the
				// header was just loaded with.
				RefreshEnvelope(true);
				if (header!=null)
					header.SetWarning(null, null);
				RefreshDocument();

				// The item is marked read only after the timer interval, and only while the control
				// is visible and the content was downloaded. Showing the message starts the timer:
				// Mono's WebBrowser never completes the document.
				if ((currentMailItem != null) && ((currentMailItem.Flags & MailFlags.HasBeenRead) == 0) && (!notDownloadedFlag) && Visible)
				{
					timerMarkRead.Start();
				}
			}
		}

		/// <summary>
		/// Copy the message
		/// </summary>
		public void Copy()
		{
			// Clipboard text is the header text from GetTextRepresentation followed by the page
			// converted to plain text.
			if (currentMail != null)
			{
				System.Text.StringBuilder    sb = new System.Text.StringBuilder();
				sb.Append(CommonOperations.GetTextRepresentation(currentMail));
				sb.Append(Utils.Text.MakePlainText(webBrowser.DocumentText));

				Clipboard.SetDataObject(sb.ToString(), true);
			}
		}

		/// <summary>
		/// Fires once, 500 ms after a load starts, and shows the waiting control for slow loads.
		/// ProgressChanged with -1 hides it again.
		/// </summary>
		private void loadingTimer_Tick(object sender, EventArgs e)
		{
			controlWaiting.Visible = true;
			loadingTimer.Enabled = false;
		}
		
		/// <summary>
		/// Runs when the zero-byte BeginRead on the header stream finishes. It reads
		/// ReturningRequestMode: 1 always sends a receipt, 2 asks the user, and any other value
		/// sends none. The item is flagged DispositionNotified in every case except a deleted
		/// account, so it is not asked about again.
		/// </summary>
		private void HeaderCallback(IAsyncResult result)
		{
			MailItem email = result.AsyncState as MailItem;
			try
			{
				if (email.Headers != null && email.Headers.ContainsKey("disposition-notification-to"))
				{
					int requestMode = Settings.Settings.Instance.GetIntValue("ReturningRequestMode", 2);
					bool sendReceipt = false;
					
					// bind to a mail account
					MailAccount acc = Utils.Accounts.GetBindingMailAccount(email.Account) ?? AccountManager.Instance.DefaultLocalAccount;
					// With no account bound to the mail, the default local account is used; the
					// check on the Deleted flag is made on that chosen account.
					if ((acc.Configuration as AccountConfiguration).Deleted) return;	// Account has been deleted

					if (requestMode == 1) sendReceipt = true;
					else if (requestMode == 2 && MessageBox.Show(
						Resources.UI.Controls_base.TheMessageSenderHasRequested, 
						Resources.UI.Controls_base.ReadReceiptRequested, 
						MessageBoxButtons.YesNo) == DialogResult.Yes) sendReceipt = true;
						
					if (sendReceipt)
					{
						// The receipt is queued in the Outbox of the chosen account and sent right
						// away only if SendImmediately is on (the default).
						ReceiptMail receiptMail = new ReceiptMail(email, acc.MailConfiguration.EmailAddress);
						MailItem receiptItem = new MailItem(receiptMail, acc, MailClient.Storage.MailType.Receipt, DateTime.UtcNow, null, null, null);
						acc.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Add(receiptItem);

						if (Settings.Settings.Instance.GetBoolValue("SendImmediately", true)) acc.SendAsync();
					}
                    email.Flags |= MailFlags.DispositionNotified;
                }
			}
			catch (MailExceptions.NotDownloadedException)
			{
				// Should never really happen.
			}
		}
		
		/// <summary>
		/// Percentage passed to webBrowser.Zoom. Values outside 21 to 199 are ignored by the
		/// setter, so setting 200 leaves it unchanged.
		/// </summary>
		int zoom = 100;
		/// <summary>
		/// Zoom percentage.
		/// </summary>
		[DefaultValue(100)]
		public int Zoom
		{
			get { return zoom; }
			set
			{
				// With no document loaded, the value is stored and applied by
				// webBrowser_DocumentCompleted.
				if ((zoom != value) && (value>20) && (value<200))
				{
					zoom = value;
					if (webBrowser.Document != null)
					{
						webBrowser.Zoom(zoom);
					}	
					else refreshZoom = true;
					
				}
			}
		}
		
		/// <summary>
		/// Returns true if zooming is possible.
		/// </summary>
		public bool CanZoom
		{
			get { return webBrowser.CanZoom; }
		}
		
		/// <summary>
		/// A progress value of -1 marks the end of loading. This hides the waiting control and
		/// stops its timer.
		/// </summary>
		private void webBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
		{
			// It's possible that document completed event won't fire
			// or fires before event connection so we may
			// loop here, this is approach for such cases.
			if (e.CurrentProgress == -1)
			{
				controlWaiting.Visible = false;
				loadingTimer.Enabled = false;
			}
		}
		
		private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// ignore about pages
			if (e.Url.Scheme == "about") return;

			MailCss.SetCss(webBrowser, MailCss.CssType.Receive);
			if (refreshZoom)
			{
				webBrowser.Zoom(zoom);
				refreshZoom = false;
			}

			// Makes sure the shown message cannot be edited in place.
			webBrowser.Document.Body.SetAttribute("contentEditable", "false");
			foreach (HtmlElement link in webBrowser.Document.Links)
			{
				// update link href to mark it as changed
				try
				{
					string href = link.GetAttribute("href");
					if (!string.IsNullOrEmpty(href))
						link.SetAttribute("href", href);
				}
				catch (ArgumentException)
				{
					// this can happen
				}
			}

			// AddImipDetailsToHtmlDocument may set notDownloadedFlag, so it runs before the
			// warning check below.
			if (currentMail != null)
				AddImagesToHtmlDocument(webBrowser.Document, currentMail);

            if(currentMailItem != null)
                AddImipDetailsToHtmlDocument(webBrowser.Document, currentMailItem);
            
			if (currentMailItem != null)
			{
				if (notDownloadedFlag)
				{
					// check if the message has already been marked for download
					if ((currentMailItem.Flags & MailFlags.MarkForDownload) != 0)
						header.SetWarning(Resources.UI.Controls_base.MessageNotDownloadedAndMarked, null);
					else
						header.SetWarning(Resources.UI.Controls_base.MessageNotDownloaded, Resources.UI.Controls_base.MarkForDownload);
				}
				else if (currentMailItem.Type == MailType.Received && ((currentMailItem.Flags & MailFlags.DispositionNotified) == 0))
				{
					// An empty buffer with a zero-length BeginRead only waits for the header
					// stream, then calls HeaderCallback with the item as state. A seekable stream
					// of length 0 is skipped, so no callback runs for it.
					byte[] buffer = new byte[0];
					try
					{
						Stream stream = headerStream = currentMailItem.MimeStructure.HeaderStream;
						if (!stream.CanSeek || stream.Length > 0)
							stream.BeginRead(buffer, 0, 0, new AsyncCallback(HeaderCallback), currentMailItem);
					}
					catch (MailExceptions.NotDownloadedException)
					{
						// should never really happen
					}
				}
			}

			// Stops here if the control was disposed during the work above, before handlers are
			// attached or subscribers are raised.
			if (this.IsDisposed)
				return;
			
			// Attached for each completed document. Each load gives a new document object, which
			// is why it is attached again each time.
			if (webBrowser.Document != null)
				webBrowser.Document.MouseDown += new HtmlElementEventHandler(Body_Click);
			
			if (documentCompletedHandler != null)
				documentCompletedHandler(this, e);
		}

		/// <summary>
		/// Shows the control's own context menu on right-click, because the browser's built-in menu
		/// is turned off.
		/// </summary>
		private void Body_Click(object sender, HtmlElementEventArgs e)
		{
			if (e.MouseButtonsPressed == MouseButtons.Right)
			{
				menuContext.Show(webBrowser, e.MousePosition);
			}
		}

		private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			if (e.Url.Scheme == "about" || e.Url.Scheme == "msg" && e.Url.Host == messageId)
				return;

			e.Cancel = true;
			if (e.Url.Scheme == "http" || e.Url.Scheme == "https" || e.Url.Scheme == "ftp")
			{
				try
				{
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Url.OriginalString)
						 {UseShellExecute = true, ErrorDialog = true});
				}
				catch (SystemException)
				{
				}
			}
            else if (e.Url.Scheme == "itip")
            {
                HandleImipUserAction(e.Url);
            }
            else if (e.Url.Scheme == "mailto")
            {
                string address = e.Url.ToString().Substring(7);
                MailAccount account = null;
                if (currentMailItem != null)
                    account = Utils.Accounts.GetBindingMailAccount(currentMailItem.Account);

                // The new mail is sent from the account bound to the message being read when there
                // is one.
                MailClient.UI.Forms.formSendMail sendMail = (account != null) ? 
                    MailClient.UI.Forms.formSendMail.CreateNew(address, account) :
                    MailClient.UI.Forms.formSendMail.CreateNew(address);
                sendMail.Show();
            }
		}

		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (webBrowser.Document != null)
				webBrowser.Document.ExecCommand("Copy", false, null);
		}

		private void toolStripMenuItem2_Click(object sender, EventArgs e)
		{
			if (webBrowser.Document != null)
				webBrowser.Document.ExecCommand("SelectAll", false, null);
		}

		/// <summary>
		/// Copy is enabled only when the document reports a selection type other than "None".
		/// </summary>
		private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (webBrowser.Document != null)
			{
				menuItem_Context_SelectAll.Enabled = true;
				menuItem_Context_Copy.Enabled = (!(webBrowser.Document.DomDocument as HtmlInterop.IHTMLDocument2).selection.type.Equals("None", StringComparison.InvariantCultureIgnoreCase));
			}
			else
			{
				menuItem_Context_SelectAll.Enabled = false;
				menuItem_Context_Copy.Enabled = false;
			}
		}

		private void viewHeaderToolStripMenuItem_Click(object sender, EventArgs e)
		{
			IMail mail = this.currentMail;
			if (mail != null) UI.Forms.formSource.CreateMailHeaderView(mail).Show();
		}

		private void viewSourceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			IMail mail = this.currentMail;
			if (mail != null) UI.Forms.formSource.CreateMailSourceView(mail).Show();
		}

		/// <summary>
		/// Ctrl+C, Ctrl+Insert and Ctrl+A are handled here because browser shortcuts are turned
		/// off. Every key is then passed to OnKeyDown, so controlMessageDetail_KeyDown sees Ctrl+F
		/// as well.
		/// </summary>
		private void webBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (this.IsDisposed)
				return;
			
			if ((e.Modifiers == Keys.Control) && (webBrowser.Document != null))
			{
				if ((e.KeyCode == Keys.C) || (e.KeyCode == Keys.Insert))
				{
					webBrowser.Document.ExecCommand("Copy", false, null);
				}
				else if (e.KeyCode == Keys.A)
				{
					webBrowser.Document.ExecCommand("SelectAll", false, null);
				}
			}

			this.OnKeyDown(new KeyEventArgs(e.KeyData));
		}
		
		/// <summary>
		/// i counts every attachment in view.Attachments, not only images, so "attachment:i" points
		/// to that position in the list. Only jpeg, png and gif images without inline disposition
		/// are appended, each below a horizontal rule.
		/// </summary>
		private void AddImagesToHtmlDocument(HtmlDocument document, IMail mail)
		{
			int i=0;
			foreach (Attachment att in view.Attachments)
			{
				if (att.MimePart.ContentType.Type == "image")
				{
					if ((att.MimePart.ContentDisposition == null) || (!att.MimePart.ContentDisposition.Inline))
					{
						if ((att.MimePart.ContentType.Subtype == "jpeg") ||	(att.MimePart.ContentType.Subtype == "png") || (att.MimePart.ContentType.Subtype == "gif"))
						{
							HtmlElement hr = document.CreateElement("hr");
							HtmlElement div = document.CreateElement("div");
							HtmlElement img = document.CreateElement("img");

							img.SetAttribute("src", "attachment:"+i);
								
							div.AppendChild(img);
							
							document.Body.AppendChild(hr);
							document.Body.AppendChild(div);
						}
					}	
				}
				i++;
			}
		}

        /// <summary>
        /// Builds the iTIP map afresh for each completed document and adds the panels to the page.
        /// Nothing is added if no account is bound to the item. A not-downloaded error sets the
        /// flag, so the later warning check shows it.
        /// </summary>
        private void AddImipDetailsToHtmlDocument(HtmlDocument document, MailItem mailItem)
        {
            try
            {
                this.iMipMessageAccount = Utils.Accounts.GetBindingMailAccount(mailItem.Account);
                if (this.iMipMessageAccount != null)
                {
                    this.iTipMessages = new System.Collections.Generic.Dictionary<string, MailClient.Schedule.Itip.ItipMessage>();

                    foreach (IMimePart imipPart in FindImipParts(mailItem.MimeStructure))
                    {
                        // process IMIP
                        System.Collections.Generic.IEnumerable<MailClient.Schedule.Itip.ItipMessage> itipMessages = MailClient.Schedule.Imip.ImipProcessor.ProcessMessage(imipPart, mailItem, this.iMipMessageAccount);

                        foreach (MailClient.Schedule.Itip.ItipMessage itipMessage in itipMessages)
                        {
                            this.iTipMessages[itipMessage.Uid.ToLower()] = itipMessage;

                            // add HTML user interface
                            string stylesheet = MailClient.UI.Schedule.Imip.ImipUserInterface.GetHTMLUserInterfaceStylesheet();
                            HtmlElement headerElement = document.CreateElement("div");
                            // Children[1] picks the style element, the one after the placeholder
                            // paragraph, and puts it at the start of the body. The panel is then
                            // inserted after Children[0], which is that style. For each message,
                            // style and panel go above those added before.
                            headerElement.InnerHtml = "<p>x</p><style>" + stylesheet + "</style>";
                            document.Body.InsertAdjacentElement(HtmlElementInsertionOrientation.AfterBegin, headerElement.Children[1]);

                            HtmlElement imipInterface = document.CreateElement("div");
                            imipInterface.InnerHtml = MailClient.UI.Schedule.Imip.ImipUserInterface.CreateHTMLUserInterface(itipMessage);
                            document.Body.Children[0].InsertAdjacentElement(HtmlElementInsertionOrientation.AfterEnd, imipInterface);
                        }
                    }
                }
            }
            catch (MailExceptions.Exception exc)
            {
                MessageBox.Show(String.Format(Resources.UI.Controls_base.FollowingProblemOccurredWhenProcessing, exc.Message), 
                    Resources.UI.Controls_base.ImipError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (MailExceptions.NotDownloadedException)
            {
                this.notDownloadedFlag = true;
            }
            catch (IOException)
            {
                // doesn't have any content
            }
        }

        /// <summary>
        /// Walks multipart parts depth first and yields each text/calendar part that has a method
        /// parameter, in document order. Other parts are skipped, and a message that is not
        /// multipart yields at most itself.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<IMimePart> FindImipParts(IMimePart rootPart)
        {
            if (rootPart.ContentType.Type.Equals("multipart"))
            {
                foreach (IMimePart part in rootPart.Subparts)
                {
                    foreach (IMimePart imipPart in FindImipParts(part))
                        yield return imipPart;
                }
            }
            else if (rootPart.ContentType.MediaType.Equals("text/calendar") && rootPart.ContentType.Parameters.ContainsKey("method"))
            {
                yield return rootPart;
            }
        }

        private void HandleImipUserAction(System.Uri address)
        {
            try
            {
                MailClient.Schedule.Itip.ItipMessage itipMessage;
                if (this.iTipMessages.TryGetValue(address.Host.ToLower(), out itipMessage))
                {
                    MailClient.UI.Schedule.Imip.ImipUserInterface.ProcessUserInterfaceAction(itipMessage, address.ToString(), this.currentMail, this.iMipMessageAccount);

                    // refresh this message
                    if (Settings.Settings.Instance.GetBoolValue("ReadInPlaintext", false))
                        this.webBrowser.Navigate("msg://" + this.messageId + "/viewable-plain");
                    else
                        this.webBrowser.Navigate("msg://" + this.messageId + "/viewable");
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

		/// <summary>
		/// Prints the message
		/// </summary>
		/// <param name="showUi">If false, skips the print dialog and calls directly to File/Print itself.</param>
		public void Print(bool showUi)
		{
			// Prints through the browser's ActiveX object, and the envelope is passed along with
			// it.
			if (currentMail != null)
			{
				MailPrinter.Print(
					(HtmlInterop.IWebBrowser2)webBrowser.ActiveXInstance,
					currentMail.Envelope, showUi);
			}
		}

		/// <summary>
		/// Shows the print preview
		/// </summary>
		public void PrintPreview()
		{
			if (currentMail != null)
			{
				MailPrinter.PrintPreview(
					(HtmlInterop.IWebBrowser2)webBrowser.ActiveXInstance,
					currentMail.Envelope);
			}
		}

        /// <summary>
        /// Opens the browser's find dialog by sending command id 1 in the cmdGuid group to the
        /// document's IOleCommandTarget. A missing document or a failed call shows its message in a
        /// box.
        /// </summary>
        protected void find()
        {
            try
            {
                // Get an HtmlInterop.IOleCommandTarget interface of the document
                HtmlInterop.IOleCommandTarget binding = (HtmlInterop.IOleCommandTarget) webBrowser.Document.DomDocument;

                // call the Exec method passing the correct advanced command
                uint OLECMDID_FIND = 1;
                binding.Exec(ref cmdGuid, OLECMDID_FIND, 0, null, System.IntPtr.Zero);
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Ctrl+F is marked handled and opens find; no other key is handled here.
        /// </summary>
        private void controlMessageDetail_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.F:
                        {
                            e.Handled = true;
                            find();
                            break;
                        }
                    default:
						break;
                }
            }
        }

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private ControlWaiting controlWaiting;
		/// <summary>
		/// Fires 500 ms after a load starts and shows the waiting control if loading has not
		/// finished by then.
		/// </summary>
		private System.Windows.Forms.Timer loadingTimer;
		/// <summary>
		/// Shortcuts, the built-in context menu and drag-and-drop are turned off for this browser
		/// below. The control provides copy, select-all and the menu itself.
		/// </summary>
		private WebBrowserEx webBrowser;
		private System.Windows.Forms.ContextMenuStrip menuContext;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Copy;
		private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator1;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_ViewHeader;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_ViewSource;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SelectAll;
		/// <summary>
		/// Shows the envelope and the single warning line. Its WarningClick event is wired to
		/// WarningClick.
		/// </summary>
		private controlHeader header;

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(controlMessageDetail));
			this.loadingTimer = new System.Windows.Forms.Timer(this.components);
			this.menuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItem_Context_Copy = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_SelectAll = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Separator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_ViewHeader = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_ViewSource = new System.Windows.Forms.ToolStripMenuItem();
			this.controlWaiting = new ControlWaiting();
			this.webBrowser = new WebBrowserEx();
			this.header = new controlHeader();
			this.menuContext.SuspendLayout();
			this.SuspendLayout();
			// 
			// loadingTimer
			// 
			this.loadingTimer.Interval = 500;
			this.loadingTimer.Tick += new System.EventHandler(this.loadingTimer_Tick);
			// 
			// menuContext
			// 
			this.menuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItem_Context_Copy,
			this.menuItem_Context_SelectAll,
			this.menuItem_Context_Separator1,
			this.menuItem_Context_ViewHeader,
			this.menuItem_Context_ViewSource});
			this.menuContext.Name = "contextMenu";
			resources.ApplyResources(this.menuContext, "menuContext");
			this.menuContext.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
			// 
			// menuItem_Context_Copy
			// 
			this.menuItem_Context_Copy.Name = "menuItem_Context_Copy";
			resources.ApplyResources(this.menuItem_Context_Copy, "menuItem_Context_Copy");
			this.menuItem_Context_Copy.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// menuItem_Context_SelectAll
			// 
			this.menuItem_Context_SelectAll.Name = "menuItem_Context_SelectAll";
			resources.ApplyResources(this.menuItem_Context_SelectAll, "menuItem_Context_SelectAll");
			this.menuItem_Context_SelectAll.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
			// 
			// menuItem_Context_Separator1
			// 
			this.menuItem_Context_Separator1.Name = "menuItem_Context_Separator1";
			resources.ApplyResources(this.menuItem_Context_Separator1, "menuItem_Context_Separator1");
			// 
			// menuItem_Context_ViewHeader
			// 
			this.menuItem_Context_ViewHeader.Name = "menuItem_Context_ViewHeader";
			resources.ApplyResources(this.menuItem_Context_ViewHeader, "menuItem_Context_ViewHeader");
			this.menuItem_Context_ViewHeader.Click += new System.EventHandler(this.viewHeaderToolStripMenuItem_Click);
			// 
			// menuItem_Context_ViewSource
			// 
			this.menuItem_Context_ViewSource.Name = "menuItem_Context_ViewSource";
			resources.ApplyResources(this.menuItem_Context_ViewSource, "menuItem_Context_ViewSource");
			this.menuItem_Context_ViewSource.Click += new System.EventHandler(this.viewSourceToolStripMenuItem_Click);
			// 
			// controlWaiting
			// 
			this.controlWaiting.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.controlWaiting, "controlWaiting");
			this.controlWaiting.ImageAlignment = ControlWaiting.ImageAlignmentType.Center;
			this.controlWaiting.Name = "controlWaiting";
			// 
			// webBrowser
			// 
			this.webBrowser.AllowWebBrowserDrop = false;
			resources.ApplyResources(this.webBrowser, "webBrowser");
			this.webBrowser.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.ScriptErrorsSuppressed = true;
			this.webBrowser.WebBrowserShortcutsEnabled = false;
			this.webBrowser.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(this.webBrowser_ProgressChanged);
			this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
			this.webBrowser.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.webBrowser_PreviewKeyDown);
			this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
			// 
			// header
			// 
			resources.ApplyResources(this.header, "header");
			this.header.BackColor = System.Drawing.Color.FromArgb(252, 252, 252);
			this.header.Name = "header";
			this.header.WarningClick += new System.EventHandler(this.WarningClick);
			// 
			// controlMessageDetail
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.Controls.Add(this.controlWaiting);
			this.Controls.Add(this.webBrowser);
			this.Controls.Add(this.header);
			this.ContextMenuStrip = this.menuContext;
			this.Name = "controlMessageDetail";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.controlMessageDetail_KeyDown);
			this.menuContext.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
    }
}

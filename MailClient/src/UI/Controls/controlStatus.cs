/*
 * Shows a status bar with three parts: the progress of the current action, the unread and total
 * counts of a folder, and a right-aligned button that holds an instant-messaging presence menu.
 * SetActionProgress stores the latest action and arms two one-shot timers: timerProgress reveals
 * the progress bar after a delay, and timerClear blanks the action area once the action ends.
 * imAccountCount counts the IM accounts this control has subscribed to. It goes up at construction
 * and when accounts are added, and down when an account's configuration reports "Deleted". That
 * count decides whether the IM button stays in the strip, which status the button shows, and how
 * the menu is rebuilt each time it opens.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using MailClient.UI.Forms;
using MailClient.Resources;
using MailClient.Utils;
using MailClient.Jabber;
using MailClient.UI.IM;
using MailClient.Accounts;
using MailClient.IM;
using MailClient.Storage;

#endregion

namespace MailClient.UI.Controls
{
	public class controlStatus : StatusStrip
	{
		#region Fields
		private IContainer components;
		private System.Windows.Forms.Timer timerClear;
		private ToolStripStatusLabel actionLabel;
		private ToolStripProgressBar actionProgress;
		private ToolStripStatusLabel unreadLabel;
		private ToolStripStatusLabel totalLabel;
		private ToolStripDropDownButton toolStripDropDownIM;
		private ToolStripMenuItem toolStripIMOnline;
		private ToolStripMenuItem toolStripIMAway;
		private ToolStripMenuItem toolStripIMNotAvailable;
		private ToolStripMenuItem toolStripIMInvisible;
		private ToolStripMenuItem toolStripIMOffline;
		private ToolStripMenuItem toolStripIMFreeForChat;
		private ToolStripMenuItem toolStripIMDND;
        private ToolStripMenuItem toolStripServices;
        private ToolStripMenuItem toolStripChangeMyProfile;
        private ToolStripSeparator toolStripSeparator;
        private Timer timerProgress;
		/// <summary>
		/// The last counts passed to SetFolderLabels, kept so the labels can be reformatted when
		/// the culture changes.
		/// </summary>
		private int unreadCount;
		private int totalCount;
		/// <summary>
		/// Number of local IM accounts whose events this control handles; 0 means the IM button has
		/// been removed from Items.
		/// </summary>
		private int imAccountCount;
		/// <summary>
		/// Latest progress and maximum stored by SetActionProgress, so timerProgress_Tick can apply
		/// them to the bar later.
		/// </summary>
		private int actionProgressValue;
		private int actionMaximumValue;
		/// <summary>
		/// Never displayed; kept only so SetActionProgress can tell whether the same action name
		/// now carries a different detail.
		/// </summary>
		private string actionDetail;
		#endregion

		#region Initialization

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(controlStatus));
            this.timerClear = new System.Windows.Forms.Timer(this.components);
            this.actionLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.actionProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.unreadLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.totalLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripDropDownIM = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripIMOnline = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripIMFreeForChat = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripIMAway = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripIMNotAvailable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripIMDND = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripIMInvisible = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripIMOffline = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripChangeMyProfile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripServices = new System.Windows.Forms.ToolStripMenuItem();
            this.timerProgress = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerClear
            // 
            this.timerClear.Interval = 300;
            this.timerClear.Tick += new System.EventHandler(this.timerClear_Tick);
            // 
            // actionLabel
            // 
            this.actionLabel.Image = global::MailClient.Properties.Resources.bubble;
            resources.ApplyResources(this.actionLabel, "actionLabel");
            this.actionLabel.Margin = new System.Windows.Forms.Padding(4, 3, 0, 2);
            this.actionLabel.Name = "actionLabel";
            this.actionLabel.Spring = true;
            // 
            // actionProgress
            // 
            this.actionProgress.Name = "actionProgress";
            resources.ApplyResources(this.actionProgress, "actionProgress");
            // 
            // unreadLabel
            // 
            this.unreadLabel.Name = "unreadLabel";
            resources.ApplyResources(this.unreadLabel, "unreadLabel");
            // 
            // totalLabel
            // 
            this.totalLabel.Name = "totalLabel";
            resources.ApplyResources(this.totalLabel, "totalLabel");
            // 
            // toolStripDropDownIM
            // 
            this.toolStripDropDownIM.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripDropDownIM.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripIMOnline,
            this.toolStripIMFreeForChat,
            this.toolStripIMAway,
            this.toolStripIMNotAvailable,
            this.toolStripIMDND,
            this.toolStripIMInvisible,
            this.toolStripIMOffline,
            this.toolStripSeparator,
            this.toolStripChangeMyProfile,
            this.toolStripServices});
            this.toolStripDropDownIM.Image = global::MailClient.Resources.IM.OnlineStatus.jabber_offline_16x16;
            resources.ApplyResources(this.toolStripDropDownIM, "toolStripDropDownIM");
            this.toolStripDropDownIM.Margin = new System.Windows.Forms.Padding(12, 2, 0, 0);
            this.toolStripDropDownIM.Name = "toolStripDropDownIM";
            this.toolStripDropDownIM.DropDownOpening += new System.EventHandler(this.toolStripDropDownIM_DropDownOpening);
            // 
            // toolStripIMOnline
            // 
            this.toolStripIMOnline.Image = global::MailClient.Resources.IM.OnlineStatus.jabber_online_16x16;
            this.toolStripIMOnline.Name = "toolStripIMOnline";
            resources.ApplyResources(this.toolStripIMOnline, "toolStripIMOnline");
            this.toolStripIMOnline.Click += new System.EventHandler(this.toolStripIMOnline_Click);
            // 
            // toolStripIMFreeForChat
            // 
            this.toolStripIMFreeForChat.Image = global::MailClient.Resources.IM.OnlineStatus.jabber_chat_16x16;
            this.toolStripIMFreeForChat.Name = "toolStripIMFreeForChat";
            resources.ApplyResources(this.toolStripIMFreeForChat, "toolStripIMFreeForChat");
            this.toolStripIMFreeForChat.Click += new System.EventHandler(this.toolStripIMFreeForChat_Click);
            // 
            // toolStripIMAway
            // 
            this.toolStripIMAway.Image = global::MailClient.Resources.IM.OnlineStatus.jabber_away_16x16;
            this.toolStripIMAway.Name = "toolStripIMAway";
            resources.ApplyResources(this.toolStripIMAway, "toolStripIMAway");
            this.toolStripIMAway.Click += new System.EventHandler(this.toolStripIMAway_Click);
            // 
            // toolStripIMNotAvailable
            // 
            this.toolStripIMNotAvailable.Image = global::MailClient.Resources.IM.OnlineStatus.jabber_xa_16x16;
            this.toolStripIMNotAvailable.Name = "toolStripIMNotAvailable";
            resources.ApplyResources(this.toolStripIMNotAvailable, "toolStripIMNotAvailable");
            this.toolStripIMNotAvailable.Click += new System.EventHandler(this.toolStripIMNotAvailable_Click);
            // 
            // toolStripIMDND
            // 
            this.toolStripIMDND.Image = global::MailClient.Resources.IM.OnlineStatus.jabber_dnd_16x16;
            this.toolStripIMDND.Name = "toolStripIMDND";
            resources.ApplyResources(this.toolStripIMDND, "toolStripIMDND");
            this.toolStripIMDND.Click += new System.EventHandler(this.toolStripIMDND_Click);
            // 
            // toolStripIMInvisible
            // 
            this.toolStripIMInvisible.Image = global::MailClient.Resources.IM.OnlineStatus.jabber_invisible_16x16;
            this.toolStripIMInvisible.Name = "toolStripIMInvisible";
            resources.ApplyResources(this.toolStripIMInvisible, "toolStripIMInvisible");
            this.toolStripIMInvisible.Click += new System.EventHandler(this.toolStripIMInvisible_Click);
            // 
            // toolStripIMOffline
            // 
            this.toolStripIMOffline.Image = global::MailClient.Resources.IM.OnlineStatus.jabber_offline_16x16;
            this.toolStripIMOffline.Name = "toolStripIMOffline";
            resources.ApplyResources(this.toolStripIMOffline, "toolStripIMOffline");
            this.toolStripIMOffline.Click += new System.EventHandler(this.toolStripIMOffline_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            resources.ApplyResources(this.toolStripSeparator, "toolStripSeparator");
            // 
            // toolStripChangeMyProfile
            // 
            this.toolStripChangeMyProfile.Name = "toolStripChangeMyProfile";
            resources.ApplyResources(this.toolStripChangeMyProfile, "toolStripChangeMyProfile");
            // 
            // toolStripServices
            // 
            this.toolStripServices.Name = "toolStripServices";
            resources.ApplyResources(this.toolStripServices, "toolStripServices");
            // 
            // timerProgress
            // 
            this.timerProgress.Interval = 450;
            this.timerProgress.Tick += new System.EventHandler(this.timerProgress_Tick);
            // 
            // controlStatus
            // 
            resources.ApplyResources(this, "$this");
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.actionLabel,
            this.actionProgress,
            this.unreadLabel,
            this.totalLabel,
            this.toolStripDropDownIM});
            this.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.ResumeLayout(false);

		}
        
		public controlStatus()
		{
            // Required for Windows.Forms Class Composition Designer support
            this.InitializeComponent();

			// Subscribed after InitializeComponent because the handler formats the labels that
			// InitializeComponent creates.
			CultureChanger.Instance.CultureChanged += new EventHandler(CultureChanger_CultureChanged);

			// Must follow InitializeComponent, since it may remove the IM button from the Items
			// list filled there.
			InitializeIMStatus();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// A freshly built delegate still unsubscribes, because delegates compare by target and
			// method. This runs outside the disposing check so the singleton stops referencing
			// this control in either case.
			CultureChanger.Instance.CultureChanged -= new EventHandler(CultureChanger_CultureChanged);
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// These properties only forward to each item's Visible. SetFolderLabels and
		/// SetActionProgress also set the unread label and progress bar visibility, so later calls
		/// can override what is set here.
		/// </summary>
		public bool TotalVisible 
		{ 
			get { return this.totalLabel.Visible; }
			set { this.totalLabel.Visible = value; }
		}

		public bool UnreadVisible 
		{ 
			get { return this.unreadLabel.Visible; }
			set { this.unreadLabel.Visible = value; }
		}

		public bool ActionProgressVisible
		{
			get { return this.actionProgress.Visible; }
			set { this.actionProgress.Visible = value; }
		}

		public bool ActionLabelVisible
		{
			get { return this.actionLabel.Visible; }
			set { this.actionLabel.Visible = value; }
		}

		public bool IMButtonVisible
		{
			get { return this.toolStripDropDownIM.Visible; }
			set { this.toolStripDropDownIM.Visible = value; }
		}
        
		public controlStatus(IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            // The container overload does the same setup as the parameterless one, after
            // registering with the container so the container disposes it.
            this.InitializeComponent();

			CultureChanger.Instance.CultureChanged += new EventHandler(CultureChanger_CultureChanged);

			InitializeIMStatus();
		}

		public void RefreshInfo()
		{
			// Always recomputes the combined status across all accounts, even when there is only
			// one account.
			setStatusImage();
		}
		#endregion

		#region Event Handlers
		private void CultureChanger_CultureChanged(object sender, EventArgs e)
		{
			// Reformats with the stored counts so the localized formats follow the new culture; an
			// unread value of -1 keeps its label hidden.
			SetFolderLabels(unreadCount, totalCount);
		}

		private void timerClear_Tick(object sender, System.EventArgs e)
		{
			// Stops timerProgress too; otherwise a pending reveal could show the bar again after
			// the area was cleared.
			timerClear.Enabled = false;
			timerProgress.Enabled = false;
			this.actionProgress.Visible = false;
			this.actionLabel.Text = "";			
		}

		public void ReportException(Exception e)
		{
			// With timerClear off, the message stays until the next SetActionProgress call.
			this.timerClear.Enabled = false;
		    this.actionLabel.Text = e.Message;
			this.actionProgress.Visible = false;
		}
        
		public void SetActionProgress(string actionName, string actionDetail, int progress, int progressMax)
		{
			// Calls that arrive after the items are disposed are ignored.
			if (this.actionLabel != null && this.actionProgress != null &&
				!this.actionLabel.IsDisposed && !this.actionProgress.IsDisposed)
			{
				// Both timers are stopped so every call restarts their delays. While the bar is
				// hidden, each update re-arms the 450 ms reveal, so the bar appears only after 450
				// ms pass without a new call.
				timerClear.Enabled = false;
				timerProgress.Enabled = false;

				// A new name or detail counts as a new action; the bar is then hidden and reshown
				// after the delay with the new range.
				bool actionChanged =
					(this.actionLabel.Text != actionName || this.actionDetail != actionDetail);

				this.actionLabel.Text = actionName;
				this.actionDetail = actionDetail;
				this.actionMaximumValue = progressMax;
				this.actionProgressValue = progress;

				// A maximum of 0 means there is nothing to measure: the bar is hidden and the text
				// is cleared after 300 ms.
				if(progressMax != 0)
				{
					if (actionChanged)
						this.actionProgress.Visible = false;

					if (this.actionProgress.Visible)
					{
						// Maximum is set before Value, so a value above the old maximum fits the
						// new range.
						this.actionProgress.Maximum = this.actionMaximumValue;
						this.actionProgress.Value = this.actionProgressValue;
					}
					else
						this.timerProgress.Enabled = true;

					// Example: a new action reported as 10 of 10 hides the bar and arms
					// timerProgress (450 ms) and timerClear (300 ms). timerClear fires first and
					// stops timerProgress, so an action that finishes at once never shows the bar.
					if (progress == progressMax)
						this.timerClear.Enabled = true;
				}
				else
				{
					this.actionProgress.Visible = false;
					this.timerClear.Enabled = true;
				}
			}
		}

		private void timerProgress_Tick(object sender, EventArgs e)
		{
            // One-shot: it shows the bar once, and later updates write to the visible bar
            // directly.
            timerProgress.Enabled = false;

			// Skips updating when the latest call had no maximum.
			if (this.actionMaximumValue != 0)
			{
				if (!this.actionProgress.Visible)
					this.actionProgress.Visible = true;

				this.actionProgress.Maximum = this.actionMaximumValue;
				this.actionProgress.Value = this.actionProgressValue;
			}
		}
        
		public void SetFolderLabels(int unread, int total)
		{
			// -1 marks "no unread count": the label is hidden, but its text is still formatted
			// with -1.
			this.unreadLabel.Visible = (unread != -1);
			this.unreadLabel.Text = string.Format(Resources.UI.Controls_base.Unread0, unread);
			this.totalLabel.Text = string.Format(Resources.UI.Controls_base.Total0, total);

			// Stored after formatting so CultureChanger_CultureChanged can repeat the same call.
			this.unreadCount = unread;
			this.totalCount = total;
		}

		public void ClearFolderLabels()
		{
			// Clears only the text; the stored counts stay, so a culture change brings the old
			// texts back.
			unreadLabel.Text = String.Empty;			
			totalLabel.Text = String.Empty;
		}

		#endregion

		#region IM Status

		private void InitializeIMStatus()
		{
			// Skipped in design mode, so the designer never reaches AccountManager and the IM
			// button stays visible there.
			if(!UIUtils.DesignMode)
			{
				AccountManager am = AccountManager.Instance;
                
				foreach(IIMAccount acc in am.LocalIMAccounts)
				{                    
					imAccountCount++;
					acc.PresenceChanged += new EventHandler<PresenceStatusEventArgs>(IIMAccount_PresenceChanged);
					acc.Configuration.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);
				}

				if(imAccountCount == 0)
				{
					// The button is removed rather than hidden, so IMButtonVisible cannot bring it
					// back; LocalAccounts_AccountsAdded re-adds it.
					this.Items.Remove(this.toolStripDropDownIM);
				}

				am.LocalAccounts.AccountsAdded += new EventHandler<ItemEventArgs<IAccount>>(LocalAccounts_AccountsAdded);
			}
        }

        private void LocalAccounts_AccountsAdded(object sender, ItemEventArgs<IAccount> e)
        {
            // Only added items that are IIMAccount are counted and subscribed; other account kinds
            // are ignored.
            int oldimCount = imAccountCount;
            
            foreach (IAccount account in e.Items)
            {
                IIMAccount imaccount = account as IIMAccount;
                if (imaccount != null)
                {
                    imAccountCount++;
                    imaccount.PresenceChanged += new EventHandler<PresenceStatusEventArgs>(IIMAccount_PresenceChanged);
                    imaccount.Configuration.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);
                }
            }

            // The button returns only on a change from zero accounts; Items.Add appends it at the
            // end of the strip.
            if (oldimCount != imAccountCount && oldimCount == 0)
            {
                this.Items.Add(this.toolStripDropDownIM);
            }
        }

		void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the "Deleted" property matters here. The handler detaches from that
			// configuration so later changes to it are not counted again.
			if(e.PropertyName.Equals("Deleted"))
			{
				IAccountConfiguration conf = (IAccountConfiguration)sender;
				conf.PropertyChanged -= new PropertyChangedEventHandler(Configuration_PropertyChanged);
				// The count change and item removal are queued onto the control through
				// Marshaling.SafeBeginInvoke, the same way presence changes are handled.
				Marshaling.SafeBeginInvoke(this, new MethodInvoker(delegate {
					imAccountCount--;
					if (imAccountCount == 0)
					{
						this.Items.Remove(this.toolStripDropDownIM);
					}
				}), new object[0]);
			}
		}

		void IIMAccount_PresenceChanged(object sender, PresenceStatusEventArgs e)
		{            
			Marshaling.SafeBeginInvoke(this, new MethodInvoker(delegate {
                // With exactly one account, that account's reported status is shown directly;
                // otherwise the combined status is recomputed across all accounts.
                if (imAccountCount == 1)
                    showStatus(e.Status.Status);
                else
					setStatusImage();

			}), new object[0]);
		}

		private void setStatusImage()
		{
			// Starts from Offline, so with no accounts the button shows Offline. Because the
			// comparison is strict, the first account reaching the top priority wins a tie.
			OnlineStatus overallStatus = OnlineStatus.Offline;
			
			foreach(IIMAccount acc in AccountManager.Instance.LocalIMAccounts)
			{
                OnlineStatus accountStatus = acc.Status.Status;
                    if (MailClient.IM.Common.GetOnlineStatusPriority(accountStatus) > MailClient.IM.Common.GetOnlineStatusPriority(overallStatus))
					overallStatus = accountStatus;
			}

			showStatus(overallStatus);
		}

		/// <summary>
		/// The chat button shows the status by its image and, since the images here are blank
		/// stand-ins, by the text of the status's menu item (Offline for any other status).
		/// </summary>
		private void showStatus(OnlineStatus status)
		{
			this.toolStripDropDownIM.Image = StatusToImage(status);
			// The array order must match the first six designer items (Online, FreeForChat, Away,
			// NotAvailable, DND, Invisible). For example, Away gives index 2, which is
			// toolStripIMAway. Reordering those items changes which text is shown.
			int index = Array.IndexOf(new OnlineStatus[] { OnlineStatus.Online, OnlineStatus.FreeForChat, OnlineStatus.Away,
				OnlineStatus.NotAvailable, OnlineStatus.DoNotDisturb, OnlineStatus.Invisible }, status);
			this.toolStripDropDownIM.Text = (index < 0 ? this.toolStripIMOffline : this.toolStripDropDownIM.DropDownItems[index]).Text;
		}
		
		/// <summary>
		/// The designer items have no Tag, so the account is null and the status applies to every
		/// account. The per-account copies built in the drop-down menu carry Tag = account.
		/// </summary>
		private void toolStripIMAway_Click(object sender, EventArgs e)
		{
            ChangeIMStatus(((ToolStripItem)sender).Tag as IIMAccount, OnlineStatus.Away);
		}

        private void toolStripIMOnline_Click(object sender, EventArgs e)
		{
            ChangeIMStatus(((ToolStripItem)sender).Tag as IIMAccount, OnlineStatus.Online);
		}

        private void toolStripIMOffline_Click(object sender, EventArgs e)
		{
            ChangeIMStatus(((ToolStripItem)sender).Tag as IIMAccount, OnlineStatus.Offline);
		}

        private void toolStripIMNotAvailable_Click(object sender, EventArgs e)
		{
            ChangeIMStatus(((ToolStripItem)sender).Tag as IIMAccount, OnlineStatus.NotAvailable);
		}

        private void toolStripIMInvisible_Click(object sender, EventArgs e)
		{
            ChangeIMStatus(((ToolStripItem)sender).Tag as IIMAccount, OnlineStatus.Invisible);
		}

        private void toolStripIMDND_Click(object sender, EventArgs e)
		{
            ChangeIMStatus(((ToolStripItem)sender).Tag as IIMAccount, OnlineStatus.DoNotDisturb);
		}

        private void toolStripIMFreeForChat_Click(object sender, EventArgs e)
		{
            ChangeIMStatus(((ToolStripItem)sender).Tag as IIMAccount, OnlineStatus.FreeForChat);
		}

		private void ChangeIMStatus(IIMAccount account, OnlineStatus status)
		{
			// A null account means "all local IM accounts". Each one gets both the stored user
			// status and a new live status with the default text.
			if(account == null)
			{
				foreach(IIMAccount acc in AccountManager.Instance.LocalIMAccounts)
				{
					acc.IMConfiguration.UserStatus = status;
					acc.Status = new ExtendedOnlineStatus(status, MailClient.IM.Common.GetDefaultOnlineStatusText(status));
				}
			}
			else
			{
                account.IMConfiguration.UserStatus = status;
                account.Status = new ExtendedOnlineStatus(status, MailClient.IM.Common.GetDefaultOnlineStatusText(status));
				
			}

            // Every status except Offline opens the message form, passing the same account, which
            // may be null.
            if (status != OnlineStatus.Offline)
			{
				FormIMChangeStatusMessage statusForm = new FormIMChangeStatusMessage(account, status);
				statusForm.Show();
			}
		}

		private Image StatusToImage(OnlineStatus status)
		{            
			// Any value not listed, as well as Offline, falls back to the offline image.
			switch (status)
			{
				case OnlineStatus.Online:
					return Resources.IM.OnlineStatus.jabber_online_16x16;
				case OnlineStatus.Away:
					return Resources.IM.OnlineStatus.jabber_away_16x16;
				case OnlineStatus.NotAvailable:
					return Resources.IM.OnlineStatus.jabber_xa_16x16;
				case OnlineStatus.FreeForChat:
					return Resources.IM.OnlineStatus.jabber_chat_16x16;
				case OnlineStatus.DoNotDisturb:
					return Resources.IM.OnlineStatus.jabber_dnd_16x16;
				case OnlineStatus.Invisible:
					return Resources.IM.OnlineStatus.jabber_invisible_16x16;
				case OnlineStatus.Offline:
				default:
					return Resources.IM.OnlineStatus.jabber_offline_16x16;
			}
		}

		/// <summary>
		/// The menu is rebuilt every time it opens, so it reflects the current accounts,
		/// connections and services. With more than one account, Services is grouped by account;
		/// otherwise it lists MailClient.IM.Common.GetAllServices directly.
		/// </summary>
		private void toolStripDropDownIM_DropDownOpening(object sender, EventArgs e)
		{
			// Cleared on each opening so items and click handlers built on earlier openings do not
			// pile up.
			toolStripServices.DropDownItems.Clear();
            if (this.imAccountCount > 1)
            {
                bool atLeastOne = false;
                // Accounts are enumerated as JabberAccount, since the submenus need the Jabber
                // manager and connection state.
                foreach (JabberAccount acc in AccountManager.Instance.LocalIMAccounts)
                {
                    bool atLeastOneInThis = false;                    
                    ToolStripMenuItem tmpItem = new ToolStripMenuItem(acc.IMConfiguration.AccountName);
                    tmpItem.Tag = acc;
                    tmpItem.Image = StatusToImage(acc.Status.Status);
                    toolStripServices.DropDownItems.Add(tmpItem);

                    atLeastOneInThis = false;

                    // Only connected accounts get a submenu: subscribed services, a separator when
                    // there are any, service discovery, then privacy lists. A disconnected account
                    // appears as an empty entry.
                    if (acc.IsConnected())
                    {
                        foreach(JabberService service in acc.JabberManager.SubscribedServices)
                        {
                            ToolStripMenuItem item = new ToolStripMenuItem(MailClient.IM.Common.GetDisplayName(service.JID));
                            item.Tag = service.JID;
                            item.Image = OnlineStatusManager.GetOnlineStatusBitmapForService(service.JID);
                            item.Click += new EventHandler(menuService_Click);
                            tmpItem.DropDownItems.Add(item);
                            atLeastOneInThis = true;
                            atLeastOne = true;
                        }

                        if (atLeastOneInThis)
                        {
                            ToolStripSeparator separator = new ToolStripSeparator();
                            tmpItem.DropDownItems.Add(separator);
                        }

                        ToolStripMenuItem serviceDiscoveryItem = new ToolStripMenuItem(Resources.UI.Controls_base.ServiceDiscovery);
                        serviceDiscoveryItem.Tag = acc;
                        serviceDiscoveryItem.Click += new EventHandler(serviceDiscoveryItem_Click);
                        tmpItem.DropDownItems.Add(serviceDiscoveryItem);

                        ToolStripMenuItem privacyListsItem = new ToolStripMenuItem("Privacy lists");
                        privacyListsItem.Click += delegate { FormIMPrivacyLists.ShowIMPrivacyListsForm(); };
                        tmpItem.DropDownItems.Add(privacyListsItem);
                    }
                        
                    tmpItem.Enabled = true;
                    
                }

                if(atLeastOne)
                    toolStripServices.Enabled = atLeastOne;
            }
            else
            {
                bool atLeastOne = false;
                // With one account or none, the services from MailClient.IM.Common.GetAllServices
                // are listed flat. Services stays disabled when there are none.
                foreach (JabberService service in MailClient.IM.Common.GetAllServices())
                {
                    ToolStripMenuItem item = new ToolStripMenuItem(MailClient.IM.Common.GetDisplayName(service.JID));
                    item.Tag = service.JID;
                    item.Image = OnlineStatusManager.GetOnlineStatusBitmapForService(service.JID);
                    item.Click += new EventHandler(menuService_Click);
                    this.toolStripServices.DropDownItems.Add(item);
                    atLeastOne = true;
                }

                toolStripServices.Enabled = atLeastOne;
            }

            { // customize my profile section
                bool atLeastOne = false;
                toolStripChangeMyProfile.DropDownItems.Clear();
                foreach(JabberAccount account in AccountManager.Instance.LocalIMAccounts)
                {
                    // Only accounts that are online get a profile entry, and an entry is enabled
                    // only while its account is connected.
                    if (account.Online)
                    {                        
                        ToolStripMenuItem item = new ToolStripMenuItem(account.JabberConfiguration.AccountName);
                        item.Tag = account;
                        item.Image = Resources.IM.OnlineStatus.jabber_online_16x16;
                        item.Enabled = account.IsConnected();
                        item.Click += new EventHandler(menuProfile_Click);
                        toolStripChangeMyProfile.DropDownItems.Add(item);
                        atLeastOne = true;
                    }
                }
                toolStripChangeMyProfile.Enabled = atLeastOne;

                // Removes the "accountSeparator" and everything after it, which an earlier opening
                // added. The designer items come before it and are kept.
                ToolStripItem[] accountSeparator = toolStripDropDownIM.DropDownItems.Find("accountSeparator", false);
                if (accountSeparator.Length > 0)
                {
                    int start = toolStripDropDownIM.DropDownItems.IndexOf(accountSeparator[0]);
                    for (int i = toolStripDropDownIM.DropDownItems.Count - 1; i >= start; --i)
                        toolStripDropDownIM.DropDownItems.RemoveAt(i);
                }
                // Per-account status submenus appear only with more than one account; otherwise
                // the top-level status items already target the single account through the null
                // path.
                if (this.imAccountCount > 1)
                {
                    ToolStripSeparator sep = new ToolStripSeparator();
                    sep.Name = "accountSeparator";
                    toolStripDropDownIM.DropDownItems.Add(sep);
                    foreach (JabberAccount account in AccountManager.Instance.LocalIMAccounts)
                    {
                        if (account.Online)
                        {
                            
                            ToolStripMenuItem item = new ToolStripMenuItem(account.JabberConfiguration.AccountName);
                            item.Image = StatusToImage(account.Status.Status);
                            // Each copy reuses a designer item's text, image and click handler.
                            // Tag = account makes that handler's cast yield this account, so
                            // ChangeIMStatus changes only this account.
                            item.DropDownItems.Add(toolStripIMOnline.Text,
                                toolStripIMOnline.Image,
                                toolStripIMOnline_Click).Tag = account;
                            item.DropDownItems.Add(toolStripIMFreeForChat.Text,
                                toolStripIMFreeForChat.Image,
                                toolStripIMFreeForChat_Click).Tag = account;
                            item.DropDownItems.Add(toolStripIMAway.Text,
                                toolStripIMAway.Image,
                                toolStripIMAway_Click).Tag = account;
                            item.DropDownItems.Add(toolStripIMNotAvailable.Text,
                                toolStripIMNotAvailable.Image,
                                toolStripIMNotAvailable_Click).Tag = account;
                            item.DropDownItems.Add(toolStripIMDND.Text,
                                toolStripIMDND.Image,
                                toolStripIMDND_Click).Tag = account;
                            item.DropDownItems.Add(toolStripIMInvisible.Text,
                                toolStripIMInvisible.Image,
                                toolStripIMInvisible_Click).Tag = account;
                            item.DropDownItems.Add(toolStripIMOffline.Text,
                                toolStripIMOffline.Image,
                                toolStripIMOffline_Click).Tag = account;
                            this.toolStripDropDownIM.DropDownItems.Add(item);
                        }
                    }
                }
            }
		}

        void serviceDiscoveryItem_Click(object sender, EventArgs e)
        {
            // The Tag is the account set when the Services submenu was built; the dialog is modal,
            // owned by the main form, and disposed after it closes.
            using(FormIMServiceDiscovery dlg = new FormIMServiceDiscovery((JabberAccount)(((ToolStripItem)sender).Tag)))
                dlg.ShowDialog(UIUtils.FindMainForm());
        }

        void menuService_Click(object sender, EventArgs e)
        {
            // The Tag holds the service's JID, set when the service item was built.
            jabber.JID jid = (jabber.JID)(((ToolStripItem)sender).Tag);
            MailClient.IM.Common.ToggleServiceOnlineStatus(jid);
        }

        void menuProfile_Click(object sender, EventArgs e)
        {
            // The Tag is the account whose profile entry was clicked.
            JabberAccount account = (JabberAccount)(((ToolStripItem)sender).Tag);
            IMManager.Instance.ShowProfile(account);
        }
		#endregion
    }
}

/*
 * Shows up to four buttons in a row (contact details, send mail, instant messaging, add to
 * contacts) for either a contact item or a bare mail address. Setting Contact or MailAddress
 * clears the other one and decides which buttons are visible and which ones offer a drop-down
 * menu. OnLayout places the visible buttons from left to right. While the last visible button
 * reaches past the control's width, it switches buttons to image-only, starting from the right
 * end, and then shows the text as a tooltip on the buttons that were collapsed. Click handlers
 * open forms, compose windows or chats. The two menus are rebuilt on each drop-down click, and
 * their closing is forwarded through DropDownContextMenuClosed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using MailClient.Mail;

using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Contact;

using MailClient.IM;
using MailClient.Jabber;
using MailClient.UI.IM;
using MailClient.UI;
using MailClient.UI.Controls;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.UI.Themes;
using MailClient.UI.Forms;
using MailClient.Storage;
using MailClient.EmailClient.Outlook;

using CoreUtils = MailClient.Utils;
namespace MailClient.UI.Controls.ControlSidebar
{
	public class ContactDetailsButtons : UserControl
	{
		#region Constants
		private const int BUTTONS_HEIGHT = 22;
		private const int BUTTON_IMAGE_SIZE = 16;

		private const int DROP_DOWN_WIDTH = 12;
		#endregion
		
		/// <summary>
		/// Its FocusedContact is kept in step with the Contact and MailAddress setters, and it
		/// fills the IM and email drop-down menus.
		/// </summary>
		ContextMenuBuilder menuBuilder = new ContextMenuBuilder();
		
		private ContactItem contact;
		private MailAddress mailAddress;

		private ToolStripLookButton toolStripLookButtonContactDetail;
		private ToolStripLookButton toolStripLookButtonSendMail;
		private System.Windows.Forms.ContextMenuStrip menuIM;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip menuEmail;
		private ToolStripLookButton toolStripLookButtonAddToContacts;
		private ToolStripLookButton toolStripLookButtonIM;

		private Color buttonBorderColor 
			= ThemeManager.Instance.ActiveTheme.SidebarPopupFormBorder;
		
		/// <summary>
		/// The field starts from the active theme, but the buttons get that colour only when this
		/// setter runs. Until then, they keep the border colours set in InitializeComponent.
		/// </summary>
		public Color ButtonBorderColor {
			get { return buttonBorderColor; }
			set {
				buttonBorderColor = value;
				toolStripLookButtonContactDetail.BorderColor
					= toolStripLookButtonIM.BorderColor
					= toolStripLookButtonSendMail.BorderColor
					= toolStripLookButtonAddToContacts.BorderColor 
					= value;
			}
		}
		
		private Color mouseOverColor 
			=  PaintUtils.ChangeColorByOffset(ThemeManager.Instance.ActiveTheme.SidebarPopupFormBackgroundEnd, 30);
		
		/// <summary>
		/// The setter applies one colour to both the hover and pressed backgrounds of all four
		/// buttons.
		/// </summary>
		public Color ButtonMouseOverColor {
			get { return mouseOverColor; }
			set {
				mouseOverColor = value;
				toolStripLookButtonContactDetail.SelectedBackColor 
					= toolStripLookButtonIM.SelectedBackColor 
					= toolStripLookButtonSendMail.SelectedBackColor 
					= toolStripLookButtonAddToContacts.SelectedBackColor
					= toolStripLookButtonContactDetail.PressedBackColor
					= toolStripLookButtonIM.PressedBackColor 
					= toolStripLookButtonSendMail.PressedBackColor
					= toolStripLookButtonAddToContacts.PressedBackColor = value;
			}
		}
		
		/// <summary>
		/// Setting a contact clears mailAddress. Contact details is always shown and send mail is
		/// shown only with at least one email. The email menu is attached only for a
		/// ContactType.Contact with two or more emails. Setting null clears both fields but returns
		/// before touching the buttons, so they keep their last visibility.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public ContactItem Contact {
			get { return contact; }
			set {
				mailAddress = null;
				contact = value;
				
				menuBuilder.FocusedContact = value;
				
				if (this.Contact == null)
					return;
				
				toolStripLookButtonContactDetail.Visible = true;
				toolStripLookButtonSendMail.Visible = contact.Emails.Count > 0;
				toolStripLookButtonSendMail.DropDownContextMenu = 
					contact.Emails.Count > 1 && contact.Type == ContactType.Contact
					? menuEmail : null;
				
				toolStripLookButtonAddToContacts.Visible = false;
				toolStripLookButtonIM.Visible = contact.InstantMessengers.Count > 0;
				
				// The messengers are copied into a list so the first one can be taken; its online
				// status picks the IM button image.
				if (contact.InstantMessengers.Count > 0) {
					var contacts = new List<IContactIM>(contact.InstantMessengers);
					var IMaccount = contacts[0];
					toolStripLookButtonIM.Image = OnlineStatusManager.GetOnlineStatusBitmap(IMaccount);
				}

				// Places the IM button right after send mail, or in send mail's slot when send
				// mail is hidden. OnLayout recomputes the same positions.
				toolStripLookButtonIM.Left = 
					!toolStripLookButtonSendMail.Visible
					? toolStripLookButtonSendMail.Left
					: toolStripLookButtonSendMail.Right + toolStripLookButtonSendMail.Margin.Right
					+ toolStripLookButtonIM.Margin.Left;
			}
		}

		public event ToolStripDropDownClosedEventHandler DropDownContextMenuClosed;

		protected virtual void OnDropDownContextMenuClosed(ToolStripDropDownClosedEventArgs e)
		{
			if (DropDownContextMenuClosed != null)
				DropDownContextMenuClosed(this, e);
		}

		/// <summary>
		/// A bare address shows send mail without a drop-down menu and add to contacts, and hides
		/// contact details and IM. Setting null returns early, just like the Contact setter.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public MailAddress MailAddress {
			get { return mailAddress; }
			set {
				contact = null;
				mailAddress = value;

				menuBuilder.FocusedContact = null;
				
				if (mailAddress == null)
					return;

				toolStripLookButtonSendMail.Visible = true;
				toolStripLookButtonContactDetail.Visible = false;
				toolStripLookButtonSendMail.DropDownContextMenu = null;
				toolStripLookButtonAddToContacts.Visible = true;
				toolStripLookButtonIM.Visible = false;
			}
		}
		
		/// <summary>
		/// SupportsTransparentBackColor has to be on before BackColor is set to Transparent;
		/// otherwise WinForms rejects the colour.
		/// </summary>
		public ContactDetailsButtons()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;

			InitializeComponent();
			
			CoreUtils.CultureChanger.Instance.CultureChanged += 
				new EventHandler(CultureChanger_CultureChanged);
		}
		
		protected override void Dispose(bool disposing)
		{
			// A new delegate for the same instance method removes the one added in the
			// constructor. Without this removal, the CultureChanger singleton would keep a
			// reference to this control.
			CoreUtils.CultureChanger.Instance.CultureChanged -= 
				new EventHandler(CultureChanger_CultureChanged);
			
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Reloads the localized texts of the IM, send mail and contact details buttons from this
		/// control's resources.
		/// </summary>
		void CultureChanger_CultureChanged(object sender, EventArgs e)
		{
			System.ComponentModel.ComponentResourceManager resources = 
				new System.ComponentModel.ComponentResourceManager(typeof(ContactDetailsButtons));
			this.toolStripLookButtonIM.Text = resources.GetString("toolStripLookButtonIM.Text");
			this.toolStripLookButtonSendMail.Text = resources.GetString("toolStripLookButtonSendMail.Text");
			this.toolStripLookButtonContactDetail.Text = resources.GetString("toolStripLookButtonContactDetail.Text");
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContactDetailsButtons));
			this.menuIM = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuEmail = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripLookButtonContactDetail = new MailClient.UI.Controls.ToolStripLookButton();
			this.toolStripLookButtonAddToContacts = new MailClient.UI.Controls.ToolStripLookButton();
			this.toolStripLookButtonIM = new MailClient.UI.Controls.ToolStripLookButton();
			this.toolStripLookButtonSendMail = new MailClient.UI.Controls.ToolStripLookButton();
			this.SuspendLayout();
			// 
			// menuIM
			// 
			this.menuIM.Name = "menuIM";
			resources.ApplyResources(this.menuIM, "menuIM");
			this.menuIM.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.menuIM_Closed);
			// 
			// menuEmail
			// 
			this.menuEmail.Name = "menuEmail";
			resources.ApplyResources(this.menuEmail, "menuEmail");
			this.menuEmail.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.menuEmail_Closed);
			// 
			// toolStripLookButtonContactDetail
			// 
			resources.ApplyResources(this.toolStripLookButtonContactDetail, "toolStripLookButtonContactDetail");
			this.toolStripLookButtonContactDetail.AutoSizing = true;
			this.toolStripLookButtonContactDetail.BackColor = System.Drawing.Color.Transparent;
			this.toolStripLookButtonContactDetail.BorderColor = System.Drawing.SystemColors.Highlight;
			this.toolStripLookButtonContactDetail.CheckedBackColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonContactDetail.DropDownContextMenu = null;
			this.toolStripLookButtonContactDetail.Image = ((System.Drawing.Image)(resources.GetObject("toolStripLookButtonContactDetail.Image")));
			this.toolStripLookButtonContactDetail.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
			this.toolStripLookButtonContactDetail.ImageSize = new System.Drawing.Size(16, 16);
			this.toolStripLookButtonContactDetail.Name = "toolStripLookButtonContactDetail";
			this.toolStripLookButtonContactDetail.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
			this.toolStripLookButtonContactDetail.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
			this.toolStripLookButtonContactDetail.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
			this.toolStripLookButtonContactDetail.ToolTipText = null;
			this.toolStripLookButtonContactDetail.UseSystemColors = false;
			this.toolStripLookButtonContactDetail.ButtonClicked += new System.EventHandler(this.toolStripLookButtonContactDetail_ButtonClicked);
			// 
			// toolStripLookButtonAddToContacts
			// 
			resources.ApplyResources(this.toolStripLookButtonAddToContacts, "toolStripLookButtonAddToContacts");
			this.toolStripLookButtonAddToContacts.AutoSizing = true;
			this.toolStripLookButtonAddToContacts.BackColor = System.Drawing.Color.Transparent;
			this.toolStripLookButtonAddToContacts.BorderColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonAddToContacts.CheckedBackColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonAddToContacts.DropDownContextMenu = null;
			this.toolStripLookButtonAddToContacts.Image = ((System.Drawing.Image)(resources.GetObject("toolStripLookButtonAddToContacts.Image")));
			this.toolStripLookButtonAddToContacts.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
			this.toolStripLookButtonAddToContacts.ImageSize = new System.Drawing.Size(16, 16);
			this.toolStripLookButtonAddToContacts.Name = "toolStripLookButtonAddToContacts";
			this.toolStripLookButtonAddToContacts.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
			this.toolStripLookButtonAddToContacts.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
			this.toolStripLookButtonAddToContacts.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
			this.toolStripLookButtonAddToContacts.ToolTipText = null;
			this.toolStripLookButtonAddToContacts.UseSystemColors = false;
			this.toolStripLookButtonAddToContacts.ButtonClicked += new System.EventHandler(this.toolStripLookButtonAddToContacts_ButtonClicked);
			// 
			// toolStripLookButtonIM
			// 
			resources.ApplyResources(this.toolStripLookButtonIM, "toolStripLookButtonIM");
			this.toolStripLookButtonIM.AutoSizing = true;
			this.toolStripLookButtonIM.BackColor = System.Drawing.Color.Transparent;
			this.toolStripLookButtonIM.BorderColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonIM.CheckedBackColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonIM.DropDownContextMenu = this.menuIM;
			this.toolStripLookButtonIM.Image = null;
			this.toolStripLookButtonIM.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
			this.toolStripLookButtonIM.ImageSize = new System.Drawing.Size(16, 16);
			this.toolStripLookButtonIM.Name = "toolStripLookButtonIM";
			this.toolStripLookButtonIM.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
			this.toolStripLookButtonIM.SelectedBackColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonIM.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
			this.toolStripLookButtonIM.ToolTipText = null;
			this.toolStripLookButtonIM.UseSystemColors = false;
			this.toolStripLookButtonIM.DropDownClicked += new System.EventHandler(this.toolStripLookButtonIM_DropDownClicked);
			this.toolStripLookButtonIM.ButtonClicked += new System.EventHandler(this.toolStripLookButtonIM_ButtonClicked);
			// 
			// toolStripLookButtonSendMail
			// 
			resources.ApplyResources(this.toolStripLookButtonSendMail, "toolStripLookButtonSendMail");
			this.toolStripLookButtonSendMail.AutoSizing = true;
			this.toolStripLookButtonSendMail.BackColor = System.Drawing.Color.Transparent;
			this.toolStripLookButtonSendMail.BorderColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonSendMail.CheckedBackColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonSendMail.DropDownContextMenu = this.menuEmail;
			this.toolStripLookButtonSendMail.Image = global::MailClient.Properties.Resources.createemail2;
			this.toolStripLookButtonSendMail.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
			this.toolStripLookButtonSendMail.ImageSize = new System.Drawing.Size(16, 16);
			this.toolStripLookButtonSendMail.Name = "toolStripLookButtonSendMail";
			this.toolStripLookButtonSendMail.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
			this.toolStripLookButtonSendMail.SelectedBackColor = System.Drawing.Color.Empty;
			this.toolStripLookButtonSendMail.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
			this.toolStripLookButtonSendMail.ToolTipText = null;
			this.toolStripLookButtonSendMail.UseSystemColors = false;
			this.toolStripLookButtonSendMail.DropDownClicked += new System.EventHandler(this.toolStripLookButtonSendMail_DropDownClicked);
			this.toolStripLookButtonSendMail.ButtonClicked += new System.EventHandler(this.toolStripLookButtonSendMail_ButtonClicked);
			// 
			// ContactDetailsButtons
			// 
			this.Controls.Add(this.toolStripLookButtonContactDetail);
			this.Controls.Add(this.toolStripLookButtonSendMail);
			this.Controls.Add(this.toolStripLookButtonIM);
			this.Controls.Add(this.toolStripLookButtonAddToContacts);
			this.DoubleBuffered = true;
			this.Name = "ContactDetailsButtons";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}
		
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			
			// Every pass first restores full labels, so a wider control can show text again after
			// an earlier collapse.
			toolStripLookButtonContactDetail.Style
				= toolStripLookButtonSendMail.Style
				= toolStripLookButtonIM.Style
				= toolStripLookButtonAddToContacts.Style
				= ToolStripLookButton.DisplayStyle.ImageAndText;
			
			// find last visible button
			var lastbutton = toolStripLookButtonContactDetail;
			// The later checks override the earlier ones, so the rightmost visible button wins.
			// Contact details is the default even when it is hidden.
			if (toolStripLookButtonSendMail.Visible)
				lastbutton = toolStripLookButtonSendMail;
			if (toolStripLookButtonIM.Visible)
				lastbutton = toolStripLookButtonIM;
			if (toolStripLookButtonAddToContacts.Visible)
				lastbutton = toolStripLookButtonAddToContacts;
			
			bool relayout = false;
			// Each pass places the buttons, then switches at most one button from ImageAndText to
			// Image and repeats. Because each switch removes a candidate, the loop ends after at
			// most four collapses.
			do {
				relayout = false;
				
				// set positions of buttons
				toolStripLookButtonSendMail.Left = (toolStripLookButtonContactDetail.Visible ? 
				                                         toolStripLookButtonContactDetail.Right + 
				                                         toolStripLookButtonContactDetail.Margin.Right +
				                                         toolStripLookButtonSendMail.Margin.Left 
				                                         : toolStripLookButtonContactDetail.Left);
				
				// When send mail is hidden, IM takes the slot right after contact details, or
				// contact details' own Left when that is hidden too.
				if(toolStripLookButtonSendMail.Visible)
					toolStripLookButtonIM.Left = toolStripLookButtonSendMail.Right +
				                               toolStripLookButtonSendMail.Margin.Right 
				                               + toolStripLookButtonIM.Margin.Left;
				else
					// appear after contact details if send mail is not visible
					toolStripLookButtonIM.Left = (toolStripLookButtonContactDetail.Visible ? 
				                                         toolStripLookButtonContactDetail.Right + 
				                                         toolStripLookButtonContactDetail.Margin.Right +
				                                         toolStripLookButtonSendMail.Margin.Left 
				                                         : toolStripLookButtonContactDetail.Left);
				
				if(toolStripLookButtonIM.Visible)
					toolStripLookButtonAddToContacts.Left = toolStripLookButtonIM.Right 
					                                        + toolStripLookButtonIM.Margin.Right
					                                        + toolStripLookButtonAddToContacts.Margin.Left;
				
				else if(toolStripLookButtonSendMail.Visible)
					toolStripLookButtonAddToContacts.Left = toolStripLookButtonSendMail.Right 
					    + toolStripLookButtonSendMail.Margin.Right
					    + toolStripLookButtonAddToContacts.Margin.Left;
				
				else
					toolStripLookButtonAddToContacts.Left = toolStripLookButtonContactDetail.Visible ? 
				                                         toolStripLookButtonContactDetail.Right + 
				                                         toolStripLookButtonContactDetail.Margin.Right +
				                                         toolStripLookButtonAddToContacts.Margin.Left 
				                                         : toolStripLookButtonContactDetail.Left;
				
				// find next button to change style - visible and with ImageAndText style
				ToolStripLookButton nextButtonToChangeStyle = null;
				// The later checks override the earlier ones, so the rightmost visible button that
				// still has text is collapsed first. Contact details is a candidate without a
				// visibility check.
				if(toolStripLookButtonContactDetail.Style == ToolStripLookButton.DisplayStyle.ImageAndText)
					nextButtonToChangeStyle = toolStripLookButtonContactDetail;
				if(toolStripLookButtonSendMail.Visible 
				   && toolStripLookButtonSendMail.Style == ToolStripLookButton.DisplayStyle.ImageAndText)
					nextButtonToChangeStyle = toolStripLookButtonSendMail;
				if(toolStripLookButtonIM.Visible 
				   && toolStripLookButtonIM.Style == ToolStripLookButton.DisplayStyle.ImageAndText)
					nextButtonToChangeStyle = toolStripLookButtonIM;
				if(toolStripLookButtonAddToContacts.Visible 
				   && toolStripLookButtonAddToContacts.Style == ToolStripLookButton.DisplayStyle.ImageAndText)
					nextButtonToChangeStyle = toolStripLookButtonAddToContacts;
				
				// Example: contact details spans 0–80 and send mail 86–176 with 3-pixel margins.
				// The last edge is 176 + 3 = 179, so a width of 170 collapses send mail, while a
				// width of 200 leaves both labelled.
				if((lastbutton.Right + lastbutton.Margin.Right >= this.ClientSize.Width)
				   && nextButtonToChangeStyle != null
				   && nextButtonToChangeStyle.Style == ToolStripLookButton.DisplayStyle.ImageAndText){
					// if the last button is outside our control and the next button to change is not null, 
					// change the style and perform relayout
					nextButtonToChangeStyle.Style = ToolStripLookButton.DisplayStyle.Image;
					relayout = true;
				}
			} while(relayout);
			
			// set tooltips
			toolStripLookButtonContactDetail.ToolTipText = (toolStripLookButtonContactDetail.Style == ToolStripLookButton.DisplayStyle.Image)
				? toolStripLookButtonContactDetail.Text : string.Empty;
			// A tooltip is set only for a collapsed button, so the hidden label is still
			// available; labelled buttons get an empty tooltip.
			toolStripLookButtonSendMail.ToolTipText = (toolStripLookButtonSendMail.Style == ToolStripLookButton.DisplayStyle.Image)
				? toolStripLookButtonSendMail.Text : string.Empty;
			toolStripLookButtonIM.ToolTipText = (toolStripLookButtonIM.Style == ToolStripLookButton.DisplayStyle.Image)
				? toolStripLookButtonIM.Text : string.Empty;
			toolStripLookButtonAddToContacts.ToolTipText = (toolStripLookButtonAddToContacts.Style == ToolStripLookButton.DisplayStyle.Image)
				? toolStripLookButtonAddToContacts.Text : string.Empty;
		}
		
		/// <summary>
		/// When the flag expression holds and the contact's folder belongs to a JabberAccount, this
		/// opens the IM profile of the first messenger, if there is one. Otherwise it opens the
		/// contact form or the distribution list form, depending on the contact type.
		/// </summary>
		void toolStripLookButtonContactDetail_ButtonClicked(object sender, EventArgs e)
		{
			if (contact != null) {
				bool openJabberProfile = (contact.Folder.Type | FolderType.Root) != 0 &&
					contact.Folder.Account is JabberAccount;
				if (openJabberProfile) {
					IContactIM im = null;
					foreach (IContactIM ims in contact.InstantMessengers) {
						im = ims; break;
					}
					
					if (im != null)
						IMManager.Instance.ShowProfile(im);
				} else {
					if (contact.Type == ContactType.Contact)
						formContact.ShowContactForm(contact);
					else if (contact.Type == ContactType.DistributionList)
						FormDistributionList.ShowDistributionListForm(contact);
				}
			}
		}

		/// <summary>
		/// A contact with a primary email is addressed with the string from
		/// ContactUtils.GetContactEmails. A bare address is used as it is, and with neither,
		/// nothing happens.
		/// </summary>
		void toolStripLookButtonSendMail_ButtonClicked(object sender, EventArgs e)
		{
			if (contact != null && contact.PrimaryEmail != null) {
				string recipients = ContactUtils.GetContactEmails(contact);
				var form = formSendMail.CreateNew(recipients);
				form.Show();
			} else if (mailAddress != null && mailAddress.Address != null) {
				var form = formSendMail.CreateNew(mailAddress.Address);
				form.Show();
			}
		}

		/// <summary>
		/// Starts a chat with the contact's first messenger on the account that messenger is bound
		/// to.
		/// </summary>
		void toolStripLookButtonIM_ButtonClicked(object sender, EventArgs e)
		{
			// select first Instant messenger
			if (contact != null) {
				List<IContactIM> contacts = new List<IContactIM>(contact.InstantMessengers);
				if (contacts.Count > 0) {
					IContactIM im = contacts[0];
					IMManager.Instance.StartChat(im.BoundAccount, im);
				}
			}
		}

		/// <summary>
		/// The menu is cleared and rebuilt on each click, so it reflects the current contact; first
		/// starts at 0 and is passed by reference to the builder.
		/// </summary>
		void toolStripLookButtonIM_DropDownClicked(object sender, EventArgs e)
		{
			int first = 0;
			menuIM.Items.Clear();
			menuBuilder.CreateIMContextMenu(contact.InstantMessengers, menuIM.Items, ref first);
		}

		/// <summary>
		/// Rebuilt on each click from the contact's emails; it is attached only when the Contact
		/// setter found more than one email.
		/// </summary>
		void toolStripLookButtonSendMail_DropDownClicked(object sender, EventArgs e)
		{
			int first = 0;
			menuEmail.Items.Clear();
			menuBuilder.CreateMailContextMenu(contact.Emails, menuEmail.Items, ref first);
		}

		/// <summary>
		/// Opens a modal dialog owned by the main form, given the current mail address.
		/// </summary>
		void toolStripLookButtonAddToContacts_ButtonClicked(object sender, EventArgs e)
		{
			var form = new FormCreateContactInFolder(mailAddress);
			form.ShowDialog(UIUtils.FindMainForm());
		}

		/// <summary>
		/// Both menus report closing through the same DropDownContextMenuClosed event.
		/// </summary>
		void menuEmail_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			OnDropDownContextMenuClosed(e);
		}

		void menuIM_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			OnDropDownContextMenuClosed(e);
		}
	}
}

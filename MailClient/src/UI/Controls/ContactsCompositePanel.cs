/*
 * Panel holding one contact-folder tree that fills it. The tree is exposed through
 * ControlContactFolders.
 */
using System;
using MailClient.Storage.Application;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
	public partial class ContactsCompositePanel : UserControl
	{
		public ContactsCompositePanel() 
		{
			InitializeComponent();
			// The default folder type is set to Contact again after designer setup.
			controlContactFolders.DefaultFolderType = FolderType.Contact;
		}
		public controlContactFolders ControlContactFolders { get { return controlContactFolders;}}

		private void ContactsCompositePanel_Load(object sender, EventArgs e)
		{

		}
	}
}

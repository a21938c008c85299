/*
 * Previews the indexed-attachment card list with attachments from the account manager's global
 * folders, read-only and without a context menu. Theming goes through the main-form theme setter
 * on the control instead of the base class's recursive pass over child controls.
 */
using MailClient.Attachments;
using MailClient.Common.UI;
using MailClient.Common.UI.Themes;
using MailClient.Storage.Application;
using MailClient.Storage.IndexedAttachment.Query;
using MailClient.Storage.Query;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.ThemeEditor.UI.DataProviders;
using MailClient.UI.Controls.IndexedAttachment;
using MailClient.UI.Themes;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class AttachmentCardsVisualizer : GenericControlVisualizer<ControlIndexedAttachmentCards>
	{
		public override void Visualize(ControlPreviewPanel parent)
		{
			parent.DrawBorder = true;
			base.Visualize(parent);
			this.control.ReadOnly = true;
			// The ParentItemTypeQuery on Mail limits the cards to attachments whose parent item is
			// a mail.
			this.control.Folder = MailClient.Program.AccountManager.GlobalFolders[ItemType.IndexedAttachment].CreateFilteredFolder(new ParentItemTypeQuery((ulong)ItemType.Mail), true);
			// 350 by 350 is passed through ScaleUtils.Scale with the panel, so the preview size
			// follows the panel's scaling.
			this.control.Size = ScaleUtils.Scale(parent, new Size(350, 350));
			this.control.ItemsContextMenu = null;
		}

		public override void ApplyTheme(SerializableColorTheme theme)
		{
			ThemeSetter.SetThemeForControlOnMainForm(this.control, theme);
		}

		protected override ControlIndexedAttachmentCards CreateControl()
		{
			return new ControlIndexedAttachmentCards();
		}
	}
}

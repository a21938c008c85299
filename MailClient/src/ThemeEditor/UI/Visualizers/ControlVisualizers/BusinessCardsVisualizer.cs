/*
 * Previews contact business cards bound to the sample contact folder from ContactsProvider,
 * read-only and with no context menu. Theming goes through the main-form theme setter on the card
 * control rather than the base class's recursive pass over child controls.
 */
using MailClient.Common.UI;
using MailClient.Common.UI.Themes;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.ThemeEditor.UI.DataProviders;
using MailClient.UI.Controls.Contact;
using MailClient.UI.Themes;
using System.Windows.Forms;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class BusinessCardsVisualizer : GenericControlVisualizer<ControlContactBusinessCards>
	{
		public override void Visualize(ControlPreviewPanel parent)
		{
			parent.DrawBorder = true;
			base.Visualize(parent);
			this.control.ReadOnly = true;
			this.control.Folder = ContactsProvider.GetContactFolder();
			this.control.ItemsContextMenu = null;
		}

		public override void ApplyTheme(SerializableColorTheme theme)
		{
			ThemeSetter.SetThemeForControlOnMainForm(this.control, theme);
		}

		protected override ControlContactBusinessCards CreateControl()
		{
			return new ControlContactBusinessCards();
		}
	}
}

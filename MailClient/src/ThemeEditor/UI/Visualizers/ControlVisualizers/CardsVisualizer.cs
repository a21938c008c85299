/*
 * Previews the account avatar list at a scaled 450 by 350 size. The size is applied after the base
 * class has created the list and added it to the preview panel.
 */
using MailClient.Common.UI;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.UI.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class CardsVisualizer : GenericControlVisualizer<ControlAccountAvatarList>
	{
		public override void Visualize(ControlPreviewPanel parent)
		{
			base.Visualize(parent);
			this.control.Size = ScaleUtils.Scale(parent, new Size(450, 350));
		}

		protected override ControlAccountAvatarList CreateControl()
		{
			return new ControlAccountAvatarList();
		}
	}
}

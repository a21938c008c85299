/*
 * Previews category clouds for a sample mail item from MailItemProvider, with interaction turned
 * off. The control is sized to its preferred size under an unbounded proposal only after the item
 * is assigned, so the measurement includes the item's categories.
 */
using MailClient.Storage.Application;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.ThemeEditor.UI.DataProviders;
using MailClient.UI.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class CategoryVisualizer : GenericControlVisualizer<ControlCategoryClouds>
	{
		public override void Visualize(ControlPreviewPanel parent)
		{
			parent.DrawBorder = true;
			base.Visualize(parent);
			this.control.NoInteraction = true;
			this.control.ItemType = ItemType.Mail;
			this.control.CategorizableItem = MailItemProvider.GetMailItem();
			this.control.Size = this.control.GetPreferredSize(new System.Drawing.Size(int.MaxValue, int.MaxValue));
		}

		protected override ControlCategoryClouds CreateControl()
		{
			return new ControlCategoryClouds();
		}
	}
}

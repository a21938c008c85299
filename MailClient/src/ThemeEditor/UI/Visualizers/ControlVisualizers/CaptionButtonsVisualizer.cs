/*
 * Previews form caption buttons on a borderless form with one extra checked caption button that
 * uses the touch image set. The form goes through the base form visualizer, which moves its
 * controls into a container. Caption mouse events and the form's own border are turned off, and
 * layout is forced so the added button gets placed.
 */
using MailClient.Common.UI;
using MailClient.Common.UI.Forms;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.UI.Themes;
using System.Windows.Forms;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class CaptionButtonsVisualizer : GenericFormVisualizer<BorderlessForm>
	{
		public override void Visualize(ControlPreviewPanel parent)
		{
			parent.DrawBorder = true;
			base.Visualize(parent);
			BorderlessForm.CaptionButtonInfo captionButtonInfo = new BorderlessForm.CaptionButtonInfo();
			captionButtonInfo.Tag = "touchInput";
			captionButtonInfo.ImageList = MultiResImageResources.FormTouch;
			captionButtonInfo.Checked = true;
			this.form.AdditionalButtons.Add(captionButtonInfo);
			this.form.AllowCaptionMouseEvents = false;
			this.form.DrawBorder = false;
			this.form.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.form.PerformLayout();
		}

		protected override BorderlessForm CreateForm()
		{
			return new BorderlessForm();
		}
	}
}

/*
 * Balloon window that adds an extended style bit and reports ShowWithoutActivation as true, so it
 * appears without taking focus.
 */
namespace MailClient.UI {
	public class NoFocusBalloonWindow : Rilling.Common.UI.Forms.BalloonWindow {
		protected override System.Windows.Forms.CreateParams CreateParams {
			get {
				System.Windows.Forms.CreateParams cp = base.CreateParams;
				cp.ExStyle |= 0x08000000;
				return cp;
			}
		}	
		protected override bool ShowWithoutActivation {
			get {
				return true;
			}
		}	
	}
}

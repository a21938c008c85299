/*
 * Hosts a new ListView as a tool strip item for tool strips and status strips; ListView returns
 * the base class's Control cast to ListView, or null.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace MailClient.UI.Controls.ToolStripControls {
	[DesignerCategory("code")]
	[ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    public class ToolStripListViewButton : ToolStripExpandableButton {
		
		public ToolStripListViewButton() : base(new ListView()) {}
		
		public ListView ListView {
			get {
				return this.Control as ListView;
			}
		}
    }
}

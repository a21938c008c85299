using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ToolStripControls
{
    /// <summary>
    /// A drop-down window that holds one control (a list, a colour picker) and closes when the
    /// user clicks elsewhere.
    /// </summary>
    public class PopupWindowHelper : ToolStripDropDown
    {
        private ToolStripControlHost host;

        public PopupWindowHelper(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
            this.AutoSize = false;
            this.Padding = Padding.Empty;
        }

        /// <summary>
        /// Puts the control into the drop-down, replacing the one before; the drop-down takes the
        /// control's size.
        /// </summary>
        public void AssignControl(Control control)
        {
            this.Items.Clear();
            host = new ToolStripControlHost(control);
            host.AutoSize = false;
            host.Margin = Padding.Empty;
            host.Padding = Padding.Empty;
            host.Size = control.Size;
            this.Items.Add(host);
            this.Size = control.Size;
            control.SizeChanged += delegate
            {
                host.Size = control.Size;
                this.Size = control.Size;
            };
        }
    }
}

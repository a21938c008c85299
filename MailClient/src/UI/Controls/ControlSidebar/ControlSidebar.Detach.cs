/*
 * Moves a sidebar box into a window of its own on request, and puts it back when the box asks to
 * be attached or its window closes. detachedForms maps each detached box to its window, and an
 * entry there is what these handlers treat as detached.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MailClient.UI.Forms.SidebarForms;

namespace MailClient.UI.Controls.ControlSidebar
{
    public partial class ControlSidebar
    {
        private readonly Dictionary<ControlSidebarBox, FormSidebarDetachedBox> detachedForms = new Dictionary<ControlSidebarBox, FormSidebarDetachedBox>();

        partial void handleDetaching(ControlSidebarBox box)
        {
            box.DetachNeeded += box_DetachNeeded;
            box.AttachNeeded += box_AttachNeeded;
        }

        partial void closeDetachedWindows()
        {
            foreach (FormSidebarDetachedBox form in new List<FormSidebarDetachedBox>(detachedForms.Values))
            {
                form.Dispose();
            }
            // After the windows are disposed the map is emptied, so a later reattach for any box
            // returns without acting.
            detachedForms.Clear();
        }

        private void box_DetachNeeded(object sender, EventArgs e)
        {
            ControlSidebarBox box = (ControlSidebarBox)sender;
            // A second detach request for a box that is already in a window is ignored.
            if (detachedForms.ContainsKey(box))
            {
                return;
            }

            this.Controls.Remove(box);
            box.Sidebar = null;
            // IsDetached is set before rebuildSplitters, so the box drops out of the attached list
            // and the layout closes its gap.
            box.IsDetached = true;
            rebuildSplitters();

            FormSidebarDetachedBox form = new FormSidebarDetachedBox(box);
            form.Text = box.Text;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = Cursor.Position;
            // Closing the window by any route brings the box back.
            form.FormClosed += delegate { reattach(box); };
            detachedForms[box] = form;
            form.Show(this.FindForm());
        }

        private void box_AttachNeeded(object sender, EventArgs e)
        {
            reattach((ControlSidebarBox)sender);
        }

        /// <summary>
        /// Brings a detached box back to its place and closes its window.
        /// </summary>
        private void reattach(ControlSidebarBox box)
        {
            FormSidebarDetachedBox form;
            if (!detachedForms.TryGetValue(box, out form))
            {
                return;
            }
            // The entry is removed before Close, so the FormClosed handler, which calls reattach
            // again, finds nothing and returns.
            detachedForms.Remove(box);

            attach(box);
            if (!form.IsDisposed)
            {
                form.Close();
            }
        }
    }
}

/*
 * Binds the color button to a Folder: it shows the folder's color and writes the user's picks back
 * to it. It listens to the folder's PropertyChanged while the button is available and stops when
 * it is hidden or disposed. Refreshes caused by folder changes are posted through
 * Marshaling.SafeBeginInvoke on Owner. The updating flag keeps refreshColor from writing the
 * folder's own color back to it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using MailClient.Storage.Application;

namespace MailClient.UI.Controls.ToolStripControls
{
    public class ToolStripFolderColor: ToolStripColor
    {
        private Folder folder;
        private bool updating;
        private bool disposed;

        public Folder Folder
        {
            get
            {
                return folder;
            }
            set
            {
                // While the button is not available, only the folder is stored; OnVisibleChanged
                // subscribes and refreshes when it becomes available.
                if (Available)
                {
                    if (folder != null)
                        folder.PropertyChanged -= folder_PropertyChanged;

                    folder = value;

                    if (folder != null)
                        folder.PropertyChanged += folder_PropertyChanged;
                    
                    refreshColor();
                }
                else
                {
                    folder = value;
                }
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Available)
            {
                if (folder != null)
                    folder.PropertyChanged += folder_PropertyChanged;

                refreshColor();
            }
            else
            {
                if (folder != null)
                    folder.PropertyChanged -= folder_PropertyChanged;
            }
            base.OnVisibleChanged(e);
        }

        protected override void OnColorChanged(EventArgs e)
        {
            // Skipped while refreshColor is copying the folder's color in, so only user changes
            // reach the folder.
            if (!updating && folder != null)
                folder.Color = Color;

            base.OnColorChanged(e);
        }

        protected void refreshColor()
        {
            // Setting Color below raises OnColorChanged, which checks this flag to avoid an echo
            // write.
            updating = true;
            
            if (folder != null)
                Color = folder.Color;
            else
                Color = Color.Empty;
            
            updating = false;
        }

        void folder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Posts the refresh to Owner through Marshaling.SafeBeginInvoke rather than running it
            // inside the event handler.
            Marshaling.SafeBeginInvoke(Owner, new MethodInvoker(() => 
            {
                refreshColor();
            }));
        }

        protected override void Dispose(bool disposing)
        {
            // The guard makes the unsubscribe and the release of the folder happen only once, even
            // with repeated Dispose calls.
            if (!disposed)
            {
                disposed = true;
                if (folder != null)
                {
                    folder.PropertyChanged -= folder_PropertyChanged;
                    folder = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}

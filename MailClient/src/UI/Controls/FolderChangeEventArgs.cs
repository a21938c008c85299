using System;
using MailClient.Storage.Application;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A folder of the folder tree was selected or its check box changed; Folder is null when
    /// nothing is selected.
    /// </summary>
    public class FolderChangeEventArgs : EventArgs
    {
        private readonly Folder folder;
        private readonly bool isChecked;

        public FolderChangeEventArgs(Folder folder, bool isChecked)
        {
            this.folder = folder;
            this.isChecked = isChecked;
        }

        public Folder Folder
        {
            get { return folder; }
        }

        /// <summary>
        /// The state of the folder's check box.
        /// </summary>
        public bool Checked
        {
            get { return isChecked; }
        }
    }
}

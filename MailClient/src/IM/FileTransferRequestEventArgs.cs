/*
 * Carries a file-transfer request as a FileTransferInfo. One constructor builds it from its parts,
 * stamped with the local DateTime.Now; the other wraps an existing one, and Info can replace it.
 */
using System;
using MailClient.Contact;

namespace MailClient.IM
{
    public class FileTransferRequestEventArgs : EventArgs
    {
        private FileTransferInfo info;

        public FileTransferRequestEventArgs(IContactIM from, FileTransferType type, string filename, string description, object data)
        {
            info = new FileTransferInfo(from, DateTime.Now, type, filename, description, data);
        }

        public FileTransferRequestEventArgs(FileTransferInfo info)
        {
            this.info = info;
        }

        public FileTransferInfo Info
        {
            get { return info; }
            set { info = value; }
        }
    }
}

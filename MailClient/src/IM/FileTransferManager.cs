using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MailClient.IM
{
    /// <summary>
    /// Keeps the file transfers of all IM accounts. An outgoing file is first announced (the peer
    /// has been offered it) and starts when the peer begins to fetch it; an incoming one starts
    /// when the user accepts the request. A transfer leaves the list when it ends.
    /// </summary>
    public class FileTransferManager
    {
        private readonly List<IMFileTransfer> transfers = new List<IMFileTransfer>();
        private readonly object transfersLock = new object();

        /// <summary>
        /// Raised when a transfer is announced or starts without being announced before.
        /// </summary>
        public event EventHandler<FileTransferEventArgs> FileTransferAdded;

        /// <summary>
        /// Raised when a contact offers a file; the handler accepts or declines it through the
        /// account.
        /// </summary>
        public event EventHandler<FileTransferRequestEventArgs> IncomingTransferRequested;

        internal FileTransferManager()
        {
        }

        /// <summary>
        /// A file offered to a peer, waiting for the peer to fetch it.
        /// </summary>
        public IMFileTransfer AddNewOutgoingFileTransfer(string name, string fileName, int size)
        {
            IMFileTransfer transfer = new IMFileTransfer(name, fileName, size, FileTransferDirection.Outgoing);
            this.add(transfer);
            return transfer;
        }

        /// <summary>
        /// The peer began to fetch an offered file: the announced transfer of that name runs the
        /// work, or a new one when none was announced.
        /// </summary>
        public IMFileTransfer StartOutgoingFileTransfer(string name, string fileName, int size, DoWorkEventHandler workHandler)
        {
            IMFileTransfer transfer = null;
            lock (this.transfersLock)
            {
                foreach (IMFileTransfer waiting in this.transfers)
                {
                    if (waiting.Direction == FileTransferDirection.Outgoing && waiting.Name == name && waiting.State == IMFileTransfer.FileTransferState.Starting)
                    {
                        transfer = waiting;
                        break;
                    }
                }
            }

            if (transfer == null)
            {
                transfer = new IMFileTransfer(name, fileName, size, FileTransferDirection.Outgoing);
                this.add(transfer);
            }

            transfer.Start(workHandler);
            return transfer;
        }

        public IMFileTransfer StartIncomingFileTransfer(string name, string fileName, int size, DoWorkEventHandler workHandler)
        {
            IMFileTransfer transfer = new IMFileTransfer(name, fileName, size, FileTransferDirection.Incoming);
            this.add(transfer);
            transfer.Start(workHandler);
            return transfer;
        }

        public void OnIncomingTransferRequested(FileTransferRequestEventArgs e)
        {
            if (this.IncomingTransferRequested != null)
                this.IncomingTransferRequested(this, e);
        }

        private void add(IMFileTransfer transfer)
        {
            lock (this.transfersLock)
                this.transfers.Add(transfer);

            EventHandler<EventArgs> ended = null;
            ended = delegate
            {
                transfer.Completed -= ended;
                transfer.Canceled -= ended;
                transfer.ErrorOccured -= ended;
                lock (this.transfersLock)
                    this.transfers.Remove(transfer);
            };
            transfer.Completed += ended;
            transfer.Canceled += ended;
            transfer.ErrorOccured += ended;

            if (this.FileTransferAdded != null)
                this.FileTransferAdded(this, new FileTransferEventArgs(transfer));
        }
    }
}

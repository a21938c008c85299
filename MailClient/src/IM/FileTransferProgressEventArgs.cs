/*
 * Packages one progress report of a file transfer for event handlers; every value is set once in
 * the constructor and exposed through readonly fields.
 */
using System;
using System.Net.Sockets;

using jabber.connection;
using jabber.protocol.client;
using jabber.protocol.x;

namespace MailClient.IM
{
	public class FileTransferProgressEventArgs: EventArgs
	{
		public readonly int PercentsDone;
		public readonly long BytesReceived;
		public readonly long TotalBytesToReceive;
		public readonly string Text;
		public readonly IMFileTransfer FileTransfer;

		/// <summary>
		/// The percentage is stored as given and is not derived from the two byte counts.
		/// </summary>
		public FileTransferProgressEventArgs(long bytesReceived, long totalBytesToReceive, int percentsDone, string text, IMFileTransfer fileTransfer)
		{
			PercentsDone = percentsDone;
			BytesReceived = bytesReceived;
			TotalBytesToReceive = totalBytesToReceive;
			Text = text;
			FileTransfer = fileTransfer;
		}
	}
}

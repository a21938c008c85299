namespace MailClient.IM
{
	/// <summary>
	/// What a transfer's work reports with each step: the bytes done, the bytes in all, and a
	/// line of text; IMFileTransfer turns it into its ProgressChanged event.
	/// </summary>
	public class FileTransferProgressInfo
	{
		public readonly long BytesReceived;
		public readonly long TotalBytesToReceive;
		public readonly string Text;

		public FileTransferProgressInfo(long bytesReceived, long totalBytesToReceive, string text)
		{
			BytesReceived = bytesReceived;
			TotalBytesToReceive = totalBytesToReceive;
			Text = text;
		}
	}
}

namespace MailClient.Imap.Base
{
	/// <summary>
	/// The tagged completion of a command: its status (OK, NO, BAD, or BYE when the connection
	/// ended) and the rest of the line.
	/// </summary>
	public sealed class BasicResponse
	{
		private readonly string status;
		private readonly string message;

		public BasicResponse(string status, string message)
		{
			this.status = status;
			this.message = message;
		}

		public string Status
		{
			get { return this.status; }
		}

		public string Message
		{
			get { return this.message; }
		}
	}
}

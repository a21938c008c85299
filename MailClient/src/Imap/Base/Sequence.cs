namespace MailClient.Imap.Base
{
	/// <summary>
	/// A range of message numbers or UIDs, start and end included; a single one has both equal.
	/// </summary>
	public sealed class Sequence
	{
		public Sequence(uint rangeStart, uint rangeEnd)
		{
			RangeStart = rangeStart;
			RangeEnd = rangeEnd;
		}

		public uint RangeStart { get; set; }

		public uint RangeEnd { get; set; }
	}
}

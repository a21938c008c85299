namespace netlib.Dns
{
	/// <summary>
	/// A mail exchanger; the lowest preference is tried first.
	/// </summary>
	public class MXRecord
	{
		public MXRecord(int preference, string exchange)
		{
			Preference = preference;
			Exchange = exchange;
		}

		public int Preference { get; private set; }

		/// <summary>
		/// The host name, without the trailing dot.
		/// </summary>
		public string Exchange { get; private set; }
	}
}

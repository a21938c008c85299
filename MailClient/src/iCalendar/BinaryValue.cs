namespace MailClient.iCalendar
{
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Binary value.
	/// </summary>
	/// <seealso cref="EncodingParameters.Encodings.BASE64"/>.
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
	public class BinaryValue : Value
	{
		/// <summary>
		/// A cached decoded value.
		/// </summary>
		protected byte[] cachedValue;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="data">The binary data.</param>
		public BinaryValue(byte[] data)
		{
			// This goes through the BinaryData setter, which encodes the bytes and stores its own
			// copy without calling CacheValue.
			BinaryData = data;
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="data">The Base64 encoded data.</param>
		public BinaryValue(string data)
			: base(data)
		{
		}

		/// <summary>
		/// Sets or gets the value as binary data. All work will be done internally.
		/// </summary>
		public byte[] BinaryData
		{
			// This returns the cached array itself.
			get { return cachedValue; }
			set
			{
				// A null value throws here. The Base64 text in data feeds Compose and Equals, and
				// the cloned array keeps later changes by the caller out.
				data = System.Convert.ToBase64String(value);
				cachedValue = value.Clone() as byte[];
			}
		}

		/// <summary>
		/// Caches the binary value.
		/// </summary>
		protected override void CacheValue()
		{
			// Invalid Base64 in data throws a FormatException from the constructor or the Data
			// setter.
			cachedValue = System.Convert.FromBase64String(data);
		}

		public override bool Equals(object obj)
		{
			BinaryValue comp = obj as BinaryValue;

			// Equality compares the Base64 text, not the decoded bytes.
			return (comp != null) ? comp.Data.Equals(this.Data) : base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return Data.GetHashCode();
		}

		/// <summary>
		/// Clones the value.
		/// </summary>
		/// <returns>Cloned value.</returns>
		public override object Clone()
		{
			// Rebuilding from the text decodes a separate array for the copy.
			return new BinaryValue(data);
		}
    }
}

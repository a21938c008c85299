namespace Sasl.Ntlm
{
	/// <summary>
	/// One entry of a challenge's target information: its type and its raw value.
	/// </summary>
	public class AttributeValuePair
	{
		private readonly AttributeType type;
		private readonly byte[] value;

		public AttributeValuePair(AttributeType type, byte[] value)
		{
			this.type = type;
			this.value = value;
		}

		public AttributeType Type
		{
			get { return type; }
		}

		public byte[] Value
		{
			get { return value; }
		}
	}
}

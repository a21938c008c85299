namespace Sasl
{
	/// <summary>
	/// The server side of one SASL exchange; no mechanism here implements one.
	/// </summary>
	public interface ISaslServer
	{
	}
}

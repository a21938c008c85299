namespace Sasl
{
	/// <summary>
	/// Decides on the server side whether supplied credentials are granted access.
	/// </summary>
	public interface IServerAuthorizer
	{
	}
}

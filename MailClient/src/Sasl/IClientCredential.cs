namespace Sasl
{
	/// <summary>
	/// The credentials a SASL client authenticates with.
	/// </summary>
	public interface IClientCredential
	{
		string UserName { get; }
		string Password { get; }
		/// <summary>
		/// The realm or domain of the user; may be empty.
		/// </summary>
		string Domain { get; }
	}
}

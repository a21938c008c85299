using System.Xml;

namespace MailClient.Jabber
{
	/// <summary>
	/// A request for a profile: an IQ that carries an empty <see cref="VCard"/>. Sent to a contact
	/// it asks for the contact's profile, sent without an address for the user's own.
	/// </summary>
	public class VCardIQ : jabber.protocol.client.IQ
	{
		public VCardIQ(XmlDocument doc) : base(doc)
		{
			this.AppendChild(new VCard(doc));
		}
	}
}

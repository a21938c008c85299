using MO = Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers
{
	/// <summary>
	/// One recipient of a mail: its display name, its address and its OlMailRecipientType.
	/// </summary>
	public class Recipient : AutoReleaseComObject<MO.Recipient>
	{
		public Recipient(MO.Recipient recipient) : base(recipient)
		{
		}

		public string Address
		{
			get { return ComObject.Address; }
		}

		public string Name
		{
			get { return ComObject.Name; }
		}

		public int Type
		{
			get { return ComObject.Type; }
			set { ComObject.Type = value; }
		}
	}
}

using System;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// A REPORT request on a collection; the subclass writes the report document.
	/// </summary>
	internal abstract class ReportCommand : XmlRequestCommand
	{
		protected Uri path;

		protected ReportCommand(Uri path)
		{
			this.path = path;
		}

		public override Uri Uri
		{
			get { return path; }
		}

		protected override string Method
		{
			get { return "REPORT"; }
		}
	}
}

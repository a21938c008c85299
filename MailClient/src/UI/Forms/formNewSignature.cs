using System.Windows.Forms;

namespace MailClient.UI.Forms
{
	public partial class formNewSignature : Form
	{
		/// <summary>
		/// Enter and Escape close the dialog with OK and Cancel results.
		/// </summary>
		public formNewSignature()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The name typed for the new signature.
		/// </summary>
		public string SignatureName
		{
			get { return textName.Text; }
		}
	}
}

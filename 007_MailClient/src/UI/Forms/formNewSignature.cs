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
	}
}

/*
 * Immutable pairing of a numeric button id with its display text, both fixed at construction.
 */
using System.Windows.Forms;


namespace MailClient.UI.Controls.OperationsControls
{
	public class OperationButton
	{
		public readonly int ButtonId;
		public readonly string ButtonText;
		
		public OperationButton(int buttonId, string buttonText)
		{
			this.ButtonId = buttonId;
			this.ButtonText = buttonText;
		}
	}
}

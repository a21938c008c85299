using System;
using System.Windows.Forms;

namespace MailClient.Accounts
{
	/// <summary>
	/// Account class for creating the account options dialogs.
	/// </summary>
	public class OptionsControl : UserControl
	{
		/// <summary>
		/// Method that is called when the account options window is closed.
		/// </summary>
		/// <param name="result">The dialog result of the account options window.</param>
		public virtual void Close(DialogResult result)
		{
		}

		/// <summary>
		/// Method that is called when the account options window OK button is pressed.
		/// </summary>
		/// <returns>Returns if the account options window can close.</returns>
		public virtual bool ValidateInput()
		{
			// The base accepts any input; override to keep the options window open on invalid
			// input.
			return true;
		}

		/// <summary>
		/// Method that returns if an account can be enabled.
		/// </summary>
		/// <returns>True if the account can be enabled; otherwise false.</returns>
		public virtual bool IsEnabled()
		{
			// Every account options panel must override this; calling the base throws.
			throw new NotImplementedException("IOptions control doesn't implement IsEnabled");
		}
	}
}

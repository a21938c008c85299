/*
 * Declares a class that has no state or behaviour beyond a parameterless constructor.
 */
using SKYPE4COMLib;

namespace MailClient.SkypeInterop
{
	public class SkypeUtils
	{
		public SkypeUtils()
		{
		}
	}
}

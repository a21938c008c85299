// Stand-in for the program's link to a running Skype client. No Skype client can be had here, so
// Skype counts as not installed and never attached: its history is empty and calls and chats are
// not started.
using SKYPE4COMLib;

namespace MailClient.SkypeInterop
{
	public class SkypeListener
	{
		public enum CallType
		{
			User,
			Number
		}

		private static readonly SkypeListener instance = new SkypeListener();

		public static SkypeListener Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Whether a Skype client is installed on this machine.
		/// </summary>
		public bool SkypeInstalled
		{
			get { return false; }
		}

		/// <summary>
		/// Whether the program is attached to a running Skype client.
		/// </summary>
		public bool Attached
		{
			get { return false; }
		}

		/// <summary>
		/// The calls with a Skype user: none without a client.
		/// </summary>
		public CallCollection GetCalls(string skypeName)
		{
			return new CallCollection();
		}

		/// <summary>
		/// The chat messages with a Skype user: none without a client.
		/// </summary>
		public ChatMessageCollection GetChatMessages(string skypeName)
		{
			return new ChatMessageCollection();
		}

		/// <summary>
		/// Does nothing: there is no client to place the call.
		/// </summary>
		public void StartCall(string target)
		{
			StartCall(target, CallType.User);
		}

		public void StartCall(string target, CallType type)
		{
		}

		/// <summary>
		/// Does nothing: there is no client to open the chat in.
		/// </summary>
		public void OpenChatWindow(string skypeName)
		{
		}
	}
}

// Stand-in for the Skype desktop client's COM library, which is not installed here. It holds the
// shapes of the calls and chat messages the program reads; no Skype client ever hands any out.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SKYPE4COMLib
{
	public enum TCallStatus
	{
		clsUnknown,
		clsInProgress,
		clsFinished
	}

	public enum TCallType
	{
		cltUnknown,
		cltIncomingP2P,
		cltOutgoingP2P
	}

	public enum TChatMessageType
	{
		cmeUnknown,
		cmeSaid
	}

	/// <summary>
	/// One call of the call history.
	/// </summary>
	public class Call
	{
		public TCallStatus Status { get; set; }
		public TCallType Type { get; set; }
		public DateTime Timestamp { get; set; }
		/// <summary>
		/// Length of the call in seconds.
		/// </summary>
		public int Duration { get; set; }
		public string PartnerDisplayName { get; set; }
	}

	public class CallCollection : IEnumerable
	{
		private readonly List<Call> calls = new List<Call>();

		public int Count
		{
			get { return calls.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return calls.GetEnumerator();
		}
	}

	/// <summary>
	/// One message of a chat.
	/// </summary>
	public class ChatMessage
	{
		public string Body { get; set; }
		public string FromHandle { get; set; }
		public DateTime Timestamp { get; set; }
		public TChatMessageType Type { get; set; }
	}

	public class ChatMessageCollection : IEnumerable
	{
		private readonly List<ChatMessage> messages = new List<ChatMessage>();

		public int Count
		{
			get { return messages.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return messages.GetEnumerator();
		}
	}
}

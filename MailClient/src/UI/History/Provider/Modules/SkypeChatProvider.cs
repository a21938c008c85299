using System;
using System.Collections.Generic;
using MailClient.Storage;
using MailClient.Contact;
using MailClient.Resources;
using System.Drawing;
using MailClient.SkypeInterop;

namespace MailClient.UI.History.Provider.Modules
{
	/// <summary>
	/// Skype history chat provider.
	/// </summary>
	public class SkypeChatProvider : BaseHistoryProvider<CommunicationHistoryItem>
	{
		/// <summary>
		/// One provider for all Skype names of the owner; none when it has no Skype name.
		/// </summary>
		public static IEnumerable<BaseHistoryProvider> GetProviders(HistoryOwner owner)
		{
			if (owner.SkypeNames.Count > 0)
				yield return new SkypeChatProvider { Owner = owner };
		}

		/// <summary>
		/// Loads the history items.
		/// </summary>
		/// <returns></returns>
		public override IEnumerable<CommunicationHistoryItem> Load(HistoryOwner owner, CancellationToken token)
		{

			// Without an attached Skype client the sequence is empty.
			if (SkypeListener.Instance.Attached)
			{
				Image icon = MailClient.Resources.IM.OnlineStatus.Skype_Online_16x16;
				foreach (var skypeName in owner.SkypeNames)
				{
					var list = SkypeListener.Instance.GetChatMessages(skypeName);
					foreach (SKYPE4COMLib.ChatMessage cm in list)
					{
						HistoryItemDirection dir;
						// The direction is decided by comparing the sender handle to the contact's
						// Skype name exactly; any other sender counts as outgoing.
						if (cm.FromHandle == skypeName)
						{
							dir = HistoryItemDirection.Incoming;
						}
						else
						{
							dir = HistoryItemDirection.Outgoing;
						}

						// Cancellation is checked before each message, so iteration stops between
						// items.
						if (token.IsCanceled) yield break;

						// Skips empty bodies and messages of unknown type. Null bodies are not
						// excluded by this test.
						if (cm.Body != string.Empty && cm.Type != SKYPE4COMLib.TChatMessageType.cmeUnknown)
						{
							yield return new CommunicationHistoryItem(icon, cm.Timestamp, cm.Body, dir, CommunicationHistoryItemType.IM, IMType.Skype, cm);
						}
					}
				}
			}
		}
	}
}

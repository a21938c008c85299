/*
 * Yields finished Skype calls of a history owner as call history items. GetProviders makes one
 * provider only when the owner has a Skype name, and Load then reads each name's calls through the
 * shared SkypeListener, yielding nothing when that listener is not attached.
 */
using System;
using System.Collections.Generic;
using MailClient.SkypeInterop;
using SKYPE4COMLib;
using System.Drawing;
using MailClient.Resources;

namespace MailClient.UI.History.Provider.Modules
{
	public class SkypeCallsProvider : BaseHistoryProvider<CommunicationHistoryItem>
	{
		/// <summary>
		/// One provider for all Skype names of the owner; none when it has no Skype name.
		/// </summary>
		public static IEnumerable<BaseHistoryProvider> GetProviders(HistoryOwner owner)
		{
			if (owner.SkypeNames.Count > 0)
				yield return new SkypeCallsProvider { Owner = owner };
		}

        public override IEnumerable<CommunicationHistoryItem> Load(HistoryOwner owner, CancellationToken token)
		{
			Bitmap picture = null;

			if (SkypeListener.Instance.Attached)
			{
				picture = MailClient.Resources.IM.OnlineStatus.Skype_Online_16x16;

				foreach (string skypename in owner.SkypeNames)
				{
                    CallCollection calls = SkypeListener.Instance.GetCalls(skypename);

					foreach (Call call in calls)
					{
						// Cancellation is checked before each call, so enumeration can stop
						// partway through a name's calls.
						if (token.IsCanceled)
							yield break;

						// Calls in any status other than finished are skipped.
						if (call.Status.ToString() == "clsFinished")
						{
							HistoryItemDirection directionType = HistoryItemDirection.Incoming;

							// Every call type except incoming P2P is reported as outgoing.
							if (call.Type.ToString() != "cltIncomingP2P")
							{
                                directionType = HistoryItemDirection.Outgoing;
							}

							yield return new CommunicationHistoryItem(picture, call.Timestamp, MailClient.Resources.SkypeInterop.SkypeCall, directionType, CommunicationHistoryItemType.Call, call);
						}
					}
				}
			}

		}

	}
}

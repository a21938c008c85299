/*
 * Previews the chat control with a fixed two-message conversation between the first two contacts
 * of the sample contact folder. Visualize builds chat properties for the sample IM account and the
 * first contact, disables the text box, and gives the control a history provider that serves
 * canned messages. That provider returns both messages as the older page, an empty later page, and
 * reports no further history either way.
 */
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.IM;
using MailClient.Storage.IM.Query;
using MailClient.Storage.Query;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.ThemeEditor.UI.DataProviders;
using MailClient.UI.Chat;
using MailClient.UI.Controls.Chat;
using MailClient.UI.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class ChatVisualizer : GenericControlVisualizer<ControlChat>
	{
		public override void Visualize(ControlPreviewPanel parent)
		{
			base.Visualize(parent);
			this.control.Size = Common.UI.ScaleUtils.Scale(parent, new System.Drawing.Size(450, 350));
			IIMAccount iMAccount = ChatProvider.GetIMAccount();
			// First throws if the sample folder has no contacts; GetOlderMessages additionally
			// needs at least two.
			ContactItem contactItem = ContactsProvider.GetContactFolder().ContactItems.First();
			ChatProperties properties = new ChatProperties(iMAccount, contactItem)
			{
				EnableMessageSelection = true,
				CanReplyToMessage = true
			};
			VisualiserHistoryProvider channelHistoryProvider = new VisualiserHistoryProvider();
			// Typing is off, while selection and reply stay enabled through the properties above.
			this.control.TextBox.Enabled = false;
			this.control.SetChannel(properties, channelHistoryProvider);
		}

		protected override ControlChat CreateControl()
		{
			return new ControlChat();
		}

		/// <summary>
		/// In-memory history for the preview; it holds no state and disposing it releases nothing.
		/// </summary>
		private class VisualiserHistoryProvider : IMessageHistoryProvider, IDisposable
		{
			public VisualiserHistoryProvider()
			{
			}

			/// <summary>
			/// Both directions report no further history, with default(DateTime) as their dates.
			/// </summary>
			public virtual bool HasOlderMessages => false;

			public virtual DateTime OldestMessageDate => default(DateTime);

			public virtual bool HasLaterMessages => false;

			public virtual DateTime LatestMessageDate => default(DateTime);

			public void Reset()
			{
			}

			/// <summary>
			/// Builds two new messages on every call. The first is incoming from the first contact,
			/// dated 15 minutes before now in UTC, and mentions the second contact. The second is
			/// outgoing from the second contact, dated now, and its mention of the first contact
			/// uses the mention_me class. The cancellation token is not used.
			/// </summary>
			public Task<IM.ChatPage> GetOlderMessages(CancellationToken cancellationToken)
			{
				ChatProvider.GetIMAccount();
				ContactItem contactItem = ContactsProvider.GetContactFolder().ContactItems.First();
				// member and lastSeen are the same second contact, fetched twice; its Oid is the
				// first argument to both composers.
				ContactItem member = ContactsProvider.GetContactFolder().ContactItems.Skip(1).First();
				ContactItem lastSeen = ContactsProvider.GetContactFolder().ContactItems.Skip(1).First();
				IMMessageComposer greeting = new IMMessageComposer(lastSeen.DataObject.Oid, contactItem, lastSeen, IMType.MailClient, contactItem.PrimaryIM.Uin, IMFlags.Incoming, DateTime.UtcNow.AddMinutes(-15.0), string.Empty, string.Empty, $"Hello <a class=\"mention\" href=\"contact://{member.PrimaryIM.Uin}\" contact=\"{member.PrimaryIM.Uin}\">Jim Faulkner</a>, how are you?");
				IMMessageComposer reply = new IMMessageComposer(lastSeen.DataObject.Oid, member, lastSeen, IMType.MailClient, member.PrimaryIM.Uin, IMFlags.Outgoing, DateTime.UtcNow, string.Empty, string.Empty, $"I'm fine, thanks for asking <a class=\"mention_me\" href=\"contact://{contactItem.PrimaryIM.Uin}\" contact=\"{contactItem.PrimaryIM.Uin}\">John Doe</a>.");
				return Task.FromResult(new IM.ChatPage(new List<MailClient.IM.IIMMessage>
				{
					greeting,
					reply
				}));
			}

			/// <summary>
			/// Returns a new empty page on each call.
			/// </summary>
			public Task<IM.ChatPage> GetLaterMessages(CancellationToken cancellationToken)
			{
				return Task.FromResult(new IM.ChatPage(new List<MailClient.IM.IIMMessage>()));
			}

			protected virtual Task<IM.ChatPage> GetOlderMessagesInt(CancellationToken cancellationToken)
			{
				return Task.FromResult(IM.ChatPage.Empty);
			}

			protected virtual Task<IM.ChatPage> GetLatterMessagesInt(CancellationToken cancellationToken)
			{
				return Task.FromResult(IM.ChatPage.Empty);
			}

			/// <summary>
			/// Messages offer reactions, reply and edit, while the channel offers no actions.
			/// </summary>
			public virtual ChatMessageActionType GetSupportedMessageActions(IIMMessage message)
			{
				return ChatMessageActionType.Reactions | ChatMessageActionType.Reply | ChatMessageActionType.Edit;
			}

			public virtual ChatChannelActionType GetSupportedChannelActions(ChannelInfo channelInfo, IContact selectedMember)
			{
				return ChatChannelActionType.None;
			}

			protected virtual void Dispose(bool disposing)
			{
			}

			public void Dispose()
			{
				Dispose(disposing: true);
				GC.SuppressFinalize(this);
			}
		}
	}
}

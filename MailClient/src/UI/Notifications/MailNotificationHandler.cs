using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using MailClient.Mail;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// New messages, one at a time or the messages of one receive grouped. The popup names the
	/// senders and subjects; clicking it brings the program to the front.
	/// </summary>
	public class MailNotificationHandler : NotificationHandler
	{
		/// <summary>
		/// How many messages a grouped popup lists.
		/// </summary>
		private const int MaxListedMails = 5;

		private readonly GUITrayIcon guiTrayIcon;

		/// <summary>
		/// The tray icon while new messages wait.
		/// </summary>
		private static readonly Icon trayIcon = Icon.FromHandle(Properties.Resources.email.GetHicon());

		public MailNotificationHandler(GUITrayIcon guiTrayIcon)
		{
			this.guiTrayIcon = guiTrayIcon;
		}

		public override NotificationPriorty Priority
		{
			get { return NotificationPriorty.High; }
		}

		public override bool IsCompatibleObject(Notification notification)
		{
			GroupedNotification group = notification as GroupedNotification;
			if (group == null)
				return notification.Item is IMail;

			bool any = false;
			foreach (Notification item in group.Items)
			{
				if (!(item.Item is IMail))
					return false;
				any = true;
			}
			return any;
		}

		public override IEnumerable<NotificationVisual> GetVisual(Notification notification)
		{
			List<IMail> mails = new List<IMail>();
			foreach (Notification item in NotificationUtils.GetContainedNotifications(notification))
				mails.Add((IMail)item.Item);

			if (mails.Count == 1)
				return Visual(senderOf(mails[0]), mails[0].Envelope.Subject);

			StringBuilder text = new StringBuilder();
			for (int i = 0; i < mails.Count && i < MaxListedMails; i++)
			{
				if (i > 0)
					text.AppendLine();
				text.Append(senderOf(mails[i])).Append(": ").Append(mails[i].Envelope.Subject);
			}

			return Visual(Resources.UI.Controls_base.NewMail + " (" + mails.Count + ")", text.ToString());
		}

		/// <summary>
		/// The tray counts the messages whose notifications wait there; a click on it deals with
		/// them (the tray icon brings the program to the front).
		/// </summary>
		public override TrayIconShowInfo SetTrayIcon(IList<Notification> notifications)
		{
			List<Notification> waiting = new List<Notification>(notifications);
			int count = 0;
			foreach (Notification notification in waiting)
				count += new List<Notification>(NotificationUtils.GetContainedNotifications(notification)).Count;

			TrayIconShowInfo info = new TrayIconShowInfo(true, false, trayIcon, Resources.UI.Controls_base.NewMail + " (" + count + ")");
			info.IconClick += delegate { waiting.ForEach(OnNotificationHandled); };
			return info;
		}

		public override void PerformAction(Notification notification, string action, string data, string itemId = null, string text = null)
		{
			guiTrayIcon.ActivateApplication();
			base.PerformAction(notification, action, data, itemId, text);
		}

		private static string senderOf(IMail mail)
		{
			MailAddress from = mail.Envelope.From;
			if (from == null)
				return String.Empty;

			return String.IsNullOrEmpty(from.Name) ? from.Address : from.Name;
		}
	}
}

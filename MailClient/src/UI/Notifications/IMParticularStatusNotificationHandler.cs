using System.Collections.Generic;
using MailClient.Contact;
using MailClient.IM;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// A chat contact that changed to one particular status. The chat account posts the contact
	/// when its status changes; the popup names the contact and the status.
	/// </summary>
	public abstract class IMParticularStatusNotificationHandler : NotificationHandler
	{
		private readonly OnlineStatus status;

		protected IMParticularStatusNotificationHandler(OnlineStatus status)
		{
			this.status = status;
		}

		public override NotificationPriorty Priority
		{
			get { return NotificationPriorty.Low; }
		}

		public override bool IsCompatibleObject(Notification notification)
		{
			IContactIM im = notification.Item as IContactIM;
			return im != null && im.Status == status;
		}

		public override IEnumerable<NotificationVisual> GetVisual(Notification notification)
		{
			IContactIM im = (IContactIM)notification.Item;
			return Visual(string.IsNullOrEmpty(im.DisplayName) ? im.Uin : im.DisplayName, status.ToString());
		}
	}
}

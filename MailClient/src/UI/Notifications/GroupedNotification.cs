using System;
using System.Collections;
using System.Collections.Generic;
using MailClient.Accounts;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Several notifications shown as one, such as the messages of one receive. Its item is the
	/// list of the items.
	/// </summary>
	public class GroupedNotification : Notification
	{
		private readonly List<Notification> items = new List<Notification>();

		/// <summary>
		/// Groups the items; an item that is not a notification yet becomes one of the account.
		/// </summary>
		public GroupedNotification(IEnumerable notifications, IAccount account, string soundFilename)
			: base(new List<object>(), account, soundFilename)
		{
			foreach (object item in notifications)
			{
				Notification notification = item as Notification ?? new Notification(item, account);
				items.Add(notification);
				((List<object>)Item).Add(notification.Item);
			}
		}

		public IEnumerable<Notification> Items
		{
			get { return items; }
		}

		public void RemoveNotification(Notification notification)
		{
			if (items.Remove(notification))
				((List<object>)Item).Remove(notification.Item);
		}

		/// <summary>
		/// The type of the first item.
		/// </summary>
		public override Type ContentType
		{
			get { return items.Count > 0 ? items[0].ContentType : typeof(object); }
		}

		/// <summary>
		/// Whether every item's notification is of the given type.
		/// </summary>
		public override bool IsContentOfType(Type type)
		{
			if (items.Count == 0)
				return false;

			foreach (Notification notification in items)
			{
				if (!notification.IsContentOfType(type))
					return false;
			}

			return true;
		}
	}
}

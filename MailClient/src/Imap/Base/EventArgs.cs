/*
 * Event argument carriers: one wraps a Notification for notification handlers, the other tells
 * disconnect handlers whether the connection was closed deliberately.
 */
using System;
namespace MailClient.Imap.Base
{
	public class NotificationEventArgs : EventArgs
	{
		private readonly Notification notification;
		public Notification Notification {
			get {
				return this.notification;
			}
		}
		public NotificationEventArgs(Notification notification)
		{
			this.notification = notification;
		}
	}
	public class DisconnectEventArgs : EventArgs
	{
		private readonly bool deliberate;
		public bool Deliberate {
			get {
				return this.deliberate;
			}
		}
		public DisconnectEventArgs(bool deliberate)
		{
			this.deliberate = deliberate;
		}
	}
}

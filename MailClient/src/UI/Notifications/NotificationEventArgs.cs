using System;

namespace MailClient.UI.Notifications
{
    /// <summary>
    /// Event arguments used to notify about a notification.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        Notification notification;
        INotificationHandler handler;


        /// <summary>
        /// Content of the event.
        /// </summary>
        public Notification Notification
        {
            get { return notification; }
            set { notification = value; }
        }

        /// <summary>
        /// Gets or sets the originating handler of the content.
        /// </summary>
        public INotificationHandler Handler
        {
            get { return handler; }
            set { handler = value; }
        }

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        /// <param name="handler">Originating handler.</param>
        /// <param name="notification">Content of the notification.</param>
        public NotificationEventArgs(INotificationHandler handler, Notification notification)
        {
            // Either argument may be null; the constructor stores them without checking.
            this.notification = notification;
            this.handler = handler;
        }
    }
}

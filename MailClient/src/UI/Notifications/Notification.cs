using MailClient.Accounts;
using System;

namespace MailClient.UI.Notifications
{
    /// <summary>
    /// Represents a notification content with a tag and item.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// An item of the notification. An item represents a content to be shown and should provide all necessary details
        /// to be used with a <see cref="INotificationHandler"/> to show the notification.
        /// </summary>
        public object Item { get; set; }

        /// <summary>
        /// An account of the notification.
        /// </summary>
        public IAccount Account { get; set; }

        /// <summary>
        /// A filename of the notification sound.
        /// </summary>
        public string SoundFilename { get; set; }

        /// <summary>
        /// An object tag.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Creates a new instance of Notification.
        /// </summary>
        public Notification(object item, IAccount account = null) : this(item, account, null)
        {
        }

        /// <summary>
        /// Creates a new instance of Notification.
        /// </summary>
        public Notification(object item, IAccount account, string soundFilename)
        {
            // Item should be non-null: ContentType calls Item.GetType() without checking for null.
            Item = item;
            Account = account;
            SoundFilename = soundFilename;
        }

        /// <summary>
        /// Gets the <see cref="Type"/> of the content.
        /// </summary>
        public virtual Type ContentType => Item.GetType();

        /// <summary>
        /// Checks whether <see cref="Type"/> of the content is valid for given <paramref name="type"/>.
        /// </summary>
        /// <param name="type">A type to compare notification type with.</param>
        /// <returns>True is the notification type is valid for given type; otherwise false.</returns>
        public virtual bool IsContentOfType(Type type)
        {
            if (Item == null) return false;

            // This checks whether the item is an instance of the given type, including its base
            // classes and implemented interfaces.
            return type.IsAssignableFrom(Item.GetType());
        }

        /// <inheritdoc cref="ToString"/>
        public override string ToString() => $"Item=[{Item}], Tag=[{Tag}], Account=[{Account}]";
    }
}

namespace MailClient.UI.Notifications
{
    /// <summary>
    /// Optional grouping header for a notification.
    /// </summary>
    public class NotificationHeader
    {
        /// <summary>
        /// Text string of the header.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Id of the header.
        /// Notification center can group messages with same id and show them in one bundle.
        /// </summary>
        public string Id { get; set; }
    }
}

using System;
using System.Drawing;

namespace MailClient.UI.Notifications
{
    /// <summary>
    /// One action button on a notification. The clicked button's Action and Data are passed back to
    /// the app.
    /// </summary>
    public class NotificationButton
    {
        /// <summary>
        /// Text string of the button.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Tool tip of the button.
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// Icon Image.
        /// </summary>
        public Image Image { get; set; }

        /// <summary>
        /// Icon Image key used as unique identifier within notification center.
        /// </summary>
        public string ImageKey { get; set; }

        /// <summary>
        /// Action which should be performed when button is clicked.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Action related data which should be returned when button is clicked.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Indicate whether this is a reply button.
        /// </summary>
        public bool IsReplyButton { get; set; }

        /// <summary>
        /// Indicate whether this button action is related to a textbox.
        /// </summary>
        public bool TextBoxRelated { get; set; }
    }
}

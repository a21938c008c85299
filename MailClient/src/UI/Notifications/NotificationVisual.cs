using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MailClient.UI.Notifications
{
    public class NotificationVisual
    {
        public const string ACTION_YES = "yes";
        public const string ACTION_NO = "no";

        /// <summary>
        /// Scenario
        /// </summary>
        public NotificationScenario Scenario { get; set; }

        /// <summary>
        /// Header
        /// </summary>
        public NotificationHeader Header { get; set; }

        /// <summary>
        /// Text string of the notification.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Additional text string of the notification.
        /// </summary>
        public string AdditionalText { get; set; }

        /// <summary>
        /// Caption of the notification window.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Attribution text of the notification.
        /// </summary>
        public string AttributionText { get; set; }

        /// <summary>
        /// List of the buttons.
        /// </summary>
        public List<NotificationButton> Buttons { get; } = new List<NotificationButton>();

        /// <summary>
        /// Show text box.
        /// </summary>
        public bool ShowTextBox { get; set; }

        /// <summary>
        /// Default text of the text box.
        /// </summary>
        public string TextBoxDefaultText { get; set; }

        /// <summary>
        /// Resource Image.
        /// </summary>
        public Image Image { get; set; }

        /// <summary>
        /// Resource Image key used as unique identifier within notification center.
        /// </summary>
        public string ImageKey { get; set; }

        /// <summary>
        /// Resource Item Identification which can be used for example as Avatar ID for IM chats.
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// Resource Additional Item Identification which can be used for example as Avatar ID for IM chats.
        /// </summary>
        public string AdditionalItemId { get; set; }

        /// <summary>
        /// Interval when should we show the notification again if not dismissed.
        /// </summary>
        public TimeSpan ShowInterval { get; set; } = TimeSpan.MaxValue;

        /// <summary>
        /// Whether to show the resource image as a circle.
        /// </summary>
        public bool CircleCrop { get; set; } = true;

        /// <summary>
        /// Builds an app-logo notification with Yes and No buttons whose actions are ACTION_YES and
        /// ACTION_NO.
        /// </summary>
        public static NotificationVisual WithYesNo(string caption, string text)
        {
            NotificationVisual visual = WithAppLogo();
            // Button icons are 16 by 16 before scaling.
            var size = MailClient.Common.UI.ScaleUtils.Scale(null, new Size(16, 16));
            visual.Buttons.Add(new NotificationButton { Text = MailClient.Resources.UI.Notifications.Yes, Action = ACTION_YES, Image = MailClient.Common.UI.ImageResources.Tick.GetSuitableImageForSize(size, true), ImageKey = "yes_icon"});
            visual.Buttons.Add(new NotificationButton { Text = MailClient.Resources.UI.Notifications.No, Action = ACTION_NO, Image = MailClient.Common.UI.ImageResources.Cross.GetSuitableImageForSize(size, true), ImageKey="no_icon"});
            visual.Caption = caption;
            visual.Text = text;
            return visual;
        }

        public static NotificationVisual WithAppLogo()
        {
            NotificationVisual visual = new NotificationVisual();
            // The icon is disposed here; the bitmap copy stays with the visual.
            using (Icon icon = new Icon(MailClient.BrandingUtils.ApplicationIcon, 256, 256))
            {
                visual.Image = icon.ToBitmap();
                visual.ImageKey = "app_icon";
            }
            return visual;
        }
        public override string ToString()
        {
            return $"Caption:{Caption}, Text={Text}, Buttons:{String.Join(",", Buttons.Select(x => x.Text))}";
        }
    }
}

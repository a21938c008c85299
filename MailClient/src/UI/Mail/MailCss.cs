using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// The style sheet added to a message page once it is loaded.
    /// </summary>
    public static class MailCss
    {
        public enum CssType
        {
            /// <summary>
            /// A received message: the interface font, quoted text marked at the left, long
            /// preformatted lines wrapped.
            /// </summary>
            Receive
        }

        public static void SetCss(WebBrowser browser, CssType type)
        {
            HtmlDocument document = browser.Document;
            if (document == null)
            {
                return;
            }

            // The browser control's document takes a new style sheet through createStyleSheet.
            dynamic domDocument = document.DomDocument;
            domDocument.createStyleSheet("", 0).cssText = GetCss(type);
        }

        private static string GetCss(CssType type)
        {
            Font font = SystemFonts.MessageBoxFont;
            return "body { font-family: '" + font.Name + "'; font-size: " + font.SizeInPoints.ToString(System.Globalization.CultureInfo.InvariantCulture) + "pt; margin: 6px; }"
                + " blockquote { border-left: 2px solid #6080c0; margin: 0 0 0 4px; padding-left: 6px; }"
                + " pre { white-space: pre-wrap; word-wrap: break-word; }";
        }
    }
}
